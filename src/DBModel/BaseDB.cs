/*
 * Generic base that gives entity classes static query helpers and instance insert and update
 * helpers over an Entity Framework context supplied by the caller. Query turns each non-null
 * property of a search-condition object into a Where filter, and CountAll, SearchAll and SearchOne
 * build on it. Instance methods only stage changes in the context: the AndFlush variants call
 * SaveChanges, and otherwise the caller must.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace WelveNix.DBModel
{
    /// <summary>
    /// 数据表基类：按查询条件查询、计数，按主键查找、删除，新增、修改
    /// </summary>
    public class BaseDB<tModel, tDB>
        where tModel : BaseDB<tModel, tDB>, new()
        where tDB : DbContext, new()
    {
        /// <summary>
        /// Found once per entity type; a type without a [Key] property fails in its type
        /// initializer. SearchAll reads this key as long?.
        /// </summary>
        private static readonly PropertyInfo keyProperty = typeof(tModel).GetProperties().First(p => p.IsDefined(typeof(KeyAttribute), true));

        private static IQueryable<tModel> Query(BaseSC sc, tDB db)
        {
            IQueryable<tModel> query = db.Set<tModel>();
            var row = Expression.Parameter(typeof(tModel), "s");
            foreach (var scProperty in sc.GetType().GetProperties())
            {
                bool isArr = scProperty.Name.EndsWith("Arr");
                // A condition named XArr filters column X; any other name must match a column
                // exactly, and names with no matching column are skipped.
                var property = typeof(tModel).GetProperty(isArr ? scProperty.Name.Substring(0, scProperty.Name.Length - 3) : scProperty.Name);
                // PageIndex and PageSize are declared on BaseSC, so they never become filters.
                if (property == null || scProperty.DeclaringType == typeof(BaseSC) || scProperty.GetValue(sc) == null)
                {
                    continue;
                }
                Expression column = Expression.Property(row, property);
                Expression value = Expression.Property(Expression.Constant(sc), scProperty);
                // Example: EmployeeInfoIdArr {5, 7} gives s =>
                // sc.EmployeeInfoIdArr.Contains(s.EmployeeInfoId), and an empty array matches no
                // rows; LoginName "a" gives s.LoginName == sc.LoginName.
                Expression test = isArr
                    ? (Expression)Expression.Call(typeof(Enumerable), "Contains", new[] { property.PropertyType }, value, column)
                    : Expression.Equal(column, value);
                // Each condition adds another Where, so all of them must hold together.
                query = query.Where(Expression.Lambda<Func<tModel, bool>>(test, row));
            }
            return query;
        }

        public static int CountAll(BaseSC sc, tDB db)
        {
            return Query(sc, db).Count();
        }

        /// <summary>
        /// 按主键倒序，PageSize大于0时分页
        /// </summary>
        public static IList<tModel> SearchAll(BaseSC sc, tDB db)
        {
            var row = Expression.Parameter(typeof(tModel), "s");
            IQueryable<tModel> query = Query(sc, db).OrderByDescending(Expression.Lambda<Func<tModel, long?>>(Expression.Property(row, keyProperty), row));
            if (sc.PageSize > 0)
            {
                // Example: PageIndex 3 with PageSize 10 skips 20 rows and takes 10; a PageIndex of
                // 0 or less counts as page 1.
                query = query.Skip((Math.Max(sc.PageIndex, 1) - 1) * sc.PageSize).Take(sc.PageSize);
            }
            return query.ToList();
        }

        public static tModel SearchOne(BaseSC sc, tDB db)
        {
            // No order is applied, so when several rows match, the row returned is not fixed.
            return Query(sc, db).FirstOrDefault();
        }

        public static tModel FindByPrimaryKey(string id, tDB db)
        {
            // Throws for text that is not a whole number; returns null when no row has that key.
            return db.Set<tModel>().Find(long.Parse(id));
        }

        public static void DeleteByPrimaryKey(string id, bool isVerify, tDB db)
        {
            var model = FindByPrimaryKey(id, db);
            if (model != null)
            {
                db.Set<tModel>().Remove(model);
            }
        }

        public void Create(tDB db)
        {
            // Only adds the entity to the context; nothing reaches the database until SaveChanges.
            db.Set<tModel>().Add((tModel)this);
        }

        public void CreateAndFlush(tDB db)
        {
            Create(db);
            db.SaveChanges();
        }

        public void Update(tDB db)
        {
            // Marks the whole entity as modified, so every mapped column is written on save, not
            // only the changed ones.
            db.Entry((tModel)this).State = EntityState.Modified;
        }

        public void UpdateAndFlush(tDB db)
        {
            Update(db);
            db.SaveChanges();
        }
    }
}
