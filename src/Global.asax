<%@ Application Codebehind="Global.asax.cs" Inherits="WelveNix.WebAPI.WebApiApplication" Language="C#" %>
