// Stand-in EF6 provider for PostgreSQL, because no EF6 PostgreSQL provider is served by the package registry here.
// Turns the EF6 command trees (query, insert, update, delete) into PostgreSQL SQL and NpgsqlParameters.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace EF6Npgsql
{
    // A row as SQL: named fields in order, each a SQL expression (string) or a nested Record (join and apply outputs).
    internal sealed class Record
    {
        public readonly List<string> Names = new List<string>();
        public readonly List<object> Values = new List<object>();

        public void Add(string name, object value)
        {
            Names.Add(name);
            Values.Add(value);
        }

        public object this[string name]
        {
            get { return Values[Names.IndexOf(name)]; }
        }
    }

    // One SELECT being built. Row is its element in terms of the aliases in From (a string or a Record).
    internal sealed class Select
    {
        public string From;
        public bool IsJoin;
        public bool Projected;
        public readonly List<string> Where = new List<string>();
        public List<string> GroupBy;
        public string OrderBy;
        public string Skip;
        public string Limit;
        public bool Distinct;
        public object Row;

        public bool Limited
        {
            get { return Skip != null || Limit != null; }
        }
    }

    internal sealed class SqlGenerator
    {
        private readonly NpgsqlCommand command;
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        private int aliasCount;
        private int parameterCount;
        private bool literals;

        private SqlGenerator(NpgsqlCommand command)
        {
            this.command = command;
        }

        public static void Generate(DbCommandTree tree, NpgsqlCommand command)
        {
            var generator = new SqlGenerator(command);
            command.CommandText = generator.Statement(tree);
            foreach (var parameter in tree.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter(parameter.Key, DbType(parameter.Value)));
            }
        }

        private string Statement(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                object row;
                return Sql(Relation(query.Query), null, out row);
            }
            var modification = (DbModificationCommandTree)tree;
            var target = modification.Target;
            string table = Table(target);
            Record columns = Columns(((DbScanExpression)target.Expression).Target.ElementType, "");
            return Bind(target.VariableName, columns, () =>
            {
                var insert = tree as DbInsertCommandTree;
                if (insert != null)
                {
                    var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return "INSERT INTO " + table + (sets.Count == 0 ? " DEFAULT VALUES" :
                        " (" + string.Join(", ", sets.Select(s => Scalar(s.Property))) + ") VALUES (" +
                        string.Join(", ", sets.Select(s => Scalar(s.Value))) + ")") + Returning(insert.Returning);
                }
                var update = tree as DbUpdateCommandTree;
                if (update != null)
                {
                    return "UPDATE " + table + " SET " +
                        string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(s => Scalar(s.Property) + " = " + Scalar(s.Value))) +
                        " WHERE " + Scalar(update.Predicate) + Returning(update.Returning);
                }
                return "DELETE FROM " + table + " WHERE " + Scalar(((DbDeleteCommandTree)tree).Predicate);
            });
        }

        private string Returning(DbExpression returning)
        {
            if (returning == null)
            {
                return "";
            }
            var row = (Record)Evaluate(returning);
            return " RETURNING " + string.Join(", ", row.Names.Select((n, i) => row.Values[i] + " AS " + Quote(n)));
        }

        // Relational expressions become a Select, merged into the input's SELECT where SQL clause order allows it.
        private Select Relation(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                {
                    var set = ((DbScanExpression)e).Target;
                    string alias = Quote("Extent" + ++aliasCount);
                    return new Select { From = Quote(set.Table ?? set.Name) + " AS " + alias, Row = Columns(set.ElementType, alias + ".") };
                }
                case DbExpressionKind.Filter:
                {
                    var filter = (DbFilterExpression)e;
                    var s = Relation(filter.Input.Expression);
                    if (s.GroupBy != null || s.Distinct || s.Limited)
                    {
                        s = Wrap(s, false);
                    }
                    s.Where.Add(Bind(filter.Input.VariableName, s.Row, () => Scalar(filter.Predicate)));
                    return s;
                }
                case DbExpressionKind.Project:
                {
                    var project = (DbProjectExpression)e;
                    var s = Relation(project.Input.Expression);
                    if (s.Distinct)
                    {
                        s = Wrap(s, false);
                    }
                    s.Row = Bind(project.Input.VariableName, s.Row, () => Evaluate(project.Projection));
                    s.Projected = true;
                    return s;
                }
                case DbExpressionKind.Sort:
                {
                    var sort = (DbSortExpression)e;
                    var s = Relation(sort.Input.Expression);
                    if (s.Distinct || s.Limited)
                    {
                        s = Wrap(s, false);
                    }
                    s.OrderBy = Bind(sort.Input.VariableName, s.Row, () => OrderBy(sort.SortOrder));
                    return s;
                }
                case DbExpressionKind.Skip:
                {
                    var skip = (DbSkipExpression)e;
                    var s = Relation(skip.Input.Expression);
                    if (s.Distinct || s.Limited)
                    {
                        s = Wrap(s, false);
                    }
                    s.OrderBy = Bind(skip.Input.VariableName, s.Row, () => OrderBy(skip.SortOrder));
                    s.Skip = Scalar(skip.Count);
                    return s;
                }
                case DbExpressionKind.Limit:
                {
                    var limit = (DbLimitExpression)e;
                    var s = Relation(limit.Argument);
                    if (s.Limit != null)
                    {
                        s = Wrap(s, false);
                    }
                    s.Limit = Scalar(limit.Limit);
                    return s;
                }
                case DbExpressionKind.Distinct:
                {
                    var s = Relation(((DbDistinctExpression)e).Argument);
                    if (s.Limited)
                    {
                        s = Wrap(s, false);
                    }
                    s.OrderBy = null;
                    s.Distinct = true;
                    return s;
                }
                case DbExpressionKind.GroupBy:
                    return GroupBy((DbGroupByExpression)e);
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                case DbExpressionKind.FullOuterJoin:
                {
                    var join = (DbJoinExpression)e;
                    var left = JoinInput(Relation(join.Left.Expression), e.ExpressionKind != DbExpressionKind.FullOuterJoin);
                    var right = JoinInput(Relation(join.Right.Expression), false);
                    string condition = Bind(join.Left.VariableName, left.Row,
                        () => Bind(join.Right.VariableName, right.Row, () => Scalar(join.JoinCondition)));
                    string keyword = e.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN "
                        : e.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " FULL OUTER JOIN ";
                    return Joined(left, keyword + Parenthesized(right) + " ON " + condition, join.Left.VariableName, join.Right.VariableName, right.Row);
                }
                case DbExpressionKind.CrossJoin:
                {
                    var inputs = ((DbCrossJoinExpression)e).Inputs;
                    var s = JoinInput(Relation(inputs[0].Expression), true);
                    var row = new Record();
                    row.Add(inputs[0].VariableName, s.Row);
                    foreach (var input in inputs.Skip(1))
                    {
                        var next = JoinInput(Relation(input.Expression), false);
                        s.From += " CROSS JOIN " + Parenthesized(next);
                        row.Add(input.VariableName, next.Row);
                    }
                    s.Row = row;
                    s.IsJoin = true;
                    return s;
                }
                case DbExpressionKind.CrossApply:
                case DbExpressionKind.OuterApply:
                {
                    var apply = (DbApplyExpression)e;
                    var left = JoinInput(Relation(apply.Input.Expression), true);
                    var right = Bind(apply.Input.VariableName, left.Row, () => Wrap(Relation(apply.Apply.Expression), true));
                    string join = e.ExpressionKind == DbExpressionKind.CrossApply
                        ? " CROSS JOIN " + right.From
                        : " LEFT JOIN " + right.From + " ON TRUE";
                    return Joined(left, join, apply.Input.VariableName, apply.Apply.VariableName, right.Row);
                }
                case DbExpressionKind.UnionAll:
                {
                    var union = (DbUnionAllExpression)e;
                    string alias = Quote("UnionAll" + ++aliasCount);
                    object row, ignored;
                    string left = Sql(Relation(union.Left), alias, out row);
                    string right = Sql(Relation(union.Right), null, out ignored);
                    return new Select { From = "((" + left + ") UNION ALL (" + right + ")) AS " + alias, Row = row };
                }
                case DbExpressionKind.NewInstance:
                {
                    var arguments = ((DbNewInstanceExpression)e).Arguments;
                    if (arguments.Count != 1)
                    {
                        throw new NotSupportedException("EF6Npgsql supports only one-row collection constructors.");
                    }
                    return new Select { Row = Evaluate(arguments[0]), Projected = true };
                }
                default:
                    throw new NotSupportedException("EF6Npgsql does not support " + e.ExpressionKind + " as a relation.");
            }
        }

        private Select GroupBy(DbGroupByExpression group)
        {
            var s = Relation(group.Input.Expression);
            if (s.GroupBy != null || s.Distinct || s.Limited)
            {
                s = Wrap(s, false);
            }
            var properties = ((RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType).Properties;
            var row = new Record();
            Bind(group.Input.VariableName, s.Row, () => Bind(group.Input.GroupVariableName, s.Row, () =>
            {
                literals = true;
                s.GroupBy = group.Keys.Select(Scalar).ToList();
                literals = false;
                for (int i = 0; i < s.GroupBy.Count; i++)
                {
                    row.Add(properties[i].Name, s.GroupBy[i]);
                }
                for (int i = 0; i < group.Aggregates.Count; i++)
                {
                    row.Add(properties[s.GroupBy.Count + i].Name, Aggregate((DbFunctionAggregate)group.Aggregates[i]));
                }
                return row;
            }));
            s.OrderBy = null;
            s.Row = row;
            s.Projected = true;
            return s;
        }

        private string Aggregate(DbFunctionAggregate aggregate)
        {
            string argument = aggregate.Arguments.Count == 0 ? "*" : Scalar(aggregate.Arguments[0]);
            string name = aggregate.Function.Name == "BigCount" ? "COUNT" : aggregate.Function.Name.ToUpperInvariant();
            return "CAST(" + name + "(" + (aggregate.Distinct ? "DISTINCT " : "") + argument + ") AS " + StoreType(aggregate.ResultType) + ")";
        }

        // A join or apply extends the left input's FROM when its clauses allow it; the right input must be plain columns.
        private Select JoinInput(Select s, bool left)
        {
            bool plain = s.Where.Count == 0 && s.OrderBy == null && !s.Projected;
            return s.From == null || s.GroupBy != null || s.Distinct || s.Limited || (!left && !plain) ? Wrap(s, false) : s;
        }

        private static Select Joined(Select left, string join, string leftName, string rightName, object rightRow)
        {
            var row = new Record();
            row.Add(leftName, left.Row);
            row.Add(rightName, rightRow);
            left.From += join;
            left.Row = row;
            left.IsJoin = true;
            return left;
        }

        private static string Parenthesized(Select s)
        {
            return s.IsJoin ? "(" + s.From + ")" : s.From;
        }

        private Select Wrap(Select s, bool lateral)
        {
            string alias = Quote("Project" + ++aliasCount);
            object row;
            string sql = Sql(s, alias, out row);
            return new Select { From = (lateral ? "LATERAL (" : "(") + sql + ") AS " + alias, Row = row };
        }

        // Renders a Select with its row flattened to uniquely named columns; row gets the columns as seen through alias.
        private static string Sql(Select s, string alias, out object row)
        {
            var columns = new List<string>();
            var names = new HashSet<string>();
            row = Flatten(s.Row, "C1", alias, columns, names);
            return "SELECT " + (s.Distinct ? "DISTINCT " : "") + (columns.Count == 0 ? "NULL" : string.Join(", ", columns)) +
                (s.From == null ? "" : " FROM " + s.From) +
                (s.Where.Count == 0 ? "" : " WHERE " + string.Join(" AND ", s.Where)) +
                (s.GroupBy == null || s.GroupBy.Count == 0 ? "" : " GROUP BY " + string.Join(", ", s.GroupBy)) +
                (s.OrderBy == null ? "" : " ORDER BY " + s.OrderBy) +
                (s.Skip == null ? "" : " OFFSET " + s.Skip) +
                (s.Limit == null ? "" : " LIMIT " + s.Limit);
        }

        private static object Flatten(object row, string name, string alias, List<string> columns, HashSet<string> names)
        {
            var record = row as Record;
            if (record == null)
            {
                string unique = name;
                for (int i = 1; !names.Add(unique); i++)
                {
                    unique = name + "_" + i;
                }
                columns.Add(row + " AS " + Quote(unique));
                return alias + "." + Quote(unique);
            }
            var result = new Record();
            for (int i = 0; i < record.Names.Count; i++)
            {
                result.Add(record.Names[i], Flatten(record.Values[i], record.Names[i], alias, columns, names));
            }
            return result;
        }

        private string OrderBy(IList<DbSortClause> keys)
        {
            literals = true;
            string sql = string.Join(", ", keys.Select(k => Scalar(k.Expression) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")));
            literals = false;
            return sql;
        }

        private string Scalar(DbExpression e)
        {
            return (string)Evaluate(e);
        }

        // Scalar expressions become SQL strings; rows become Records.
        private object Evaluate(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                    return Constant(((DbConstantExpression)e).Value, e.ResultType);
                case DbExpressionKind.Null:
                    return "NULL::" + StoreType(e.ResultType);
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.VariableReference:
                    return variables[((DbVariableReferenceExpression)e).VariableName];
                case DbExpressionKind.Property:
                {
                    var property = (DbPropertyExpression)e;
                    return ((Record)Evaluate(property.Instance))[property.Property.Name];
                }
                case DbExpressionKind.NewInstance:
                {
                    var arguments = ((DbNewInstanceExpression)e).Arguments;
                    var members = ((StructuralType)e.ResultType.EdmType).Members;
                    var row = new Record();
                    for (int i = 0; i < arguments.Count; i++)
                    {
                        row.Add(members[i].Name, Evaluate(arguments[i]));
                    }
                    return row;
                }
                case DbExpressionKind.Equals: return Binary((DbBinaryExpression)e, " = ");
                case DbExpressionKind.NotEquals: return Binary((DbBinaryExpression)e, " <> ");
                case DbExpressionKind.LessThan: return Binary((DbBinaryExpression)e, " < ");
                case DbExpressionKind.LessThanOrEquals: return Binary((DbBinaryExpression)e, " <= ");
                case DbExpressionKind.GreaterThan: return Binary((DbBinaryExpression)e, " > ");
                case DbExpressionKind.GreaterThanOrEquals: return Binary((DbBinaryExpression)e, " >= ");
                case DbExpressionKind.And: return Binary((DbBinaryExpression)e, " AND ");
                case DbExpressionKind.Or: return Binary((DbBinaryExpression)e, " OR ");
                case DbExpressionKind.Not: return "(NOT " + Scalar(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull: return "(" + Scalar(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Plus: return Arithmetic(e, " + ");
                case DbExpressionKind.Minus: return Arithmetic(e, " - ");
                case DbExpressionKind.Multiply: return Arithmetic(e, " * ");
                case DbExpressionKind.Divide: return Arithmetic(e, " / ");
                case DbExpressionKind.Modulo: return Arithmetic(e, " % ");
                case DbExpressionKind.UnaryMinus: return "(-" + Scalar(((DbArithmeticExpression)e).Arguments[0]) + ")";
                case DbExpressionKind.Case:
                {
                    var c = (DbCaseExpression)e;
                    return "CASE" + string.Concat(c.When.Select((w, i) => " WHEN " + Scalar(w) + " THEN " + Scalar(c.Then[i]))) +
                        " ELSE " + Scalar(c.Else) + " END";
                }
                case DbExpressionKind.Cast:
                    return "CAST(" + Scalar(((DbCastExpression)e).Argument) + " AS " + StoreType(e.ResultType) + ")";
                case DbExpressionKind.In:
                {
                    var @in = (DbInExpression)e;
                    return "(" + Scalar(@in.Item) + " IN (" + string.Join(", ", @in.List.Select(Scalar)) + "))";
                }
                case DbExpressionKind.Function:
                    return Function((DbFunctionExpression)e);
                case DbExpressionKind.Element:
                {
                    object row;
                    return "(" + Sql(Relation(((DbElementExpression)e).Argument), null, out row) + ")";
                }
                case DbExpressionKind.IsEmpty:
                {
                    object row;
                    return "(NOT EXISTS (" + Sql(Relation(((DbIsEmptyExpression)e).Argument), null, out row) + "))";
                }
                default:
                    throw new NotSupportedException("EF6Npgsql does not support " + e.ExpressionKind + ".");
            }
        }

        private string Binary(DbBinaryExpression e, string op)
        {
            return "(" + Scalar(e.Left) + op + Scalar(e.Right) + ")";
        }

        private string Arithmetic(DbExpression e, string op)
        {
            return "(" + string.Join(op, ((DbArithmeticExpression)e).Arguments.Select(Scalar)) + ")";
        }

        /// <summary>
        /// Only these six canonical functions translate, and every other function throws
        /// NotSupportedException, whereas the Npgsql EF6 provider also translates canonical
        /// functions such as Length, Substring, Trim and the date parts.
        /// </summary>
        private string Function(DbFunctionExpression e)
        {
            var a = e.Arguments.Select(Scalar).ToList();
            switch (e.Function.NamespaceName == "Edm" ? e.Function.Name : null)
            {
                case "ToLower": return "lower(" + a[0] + ")";
                case "ToUpper": return "upper(" + a[0] + ")";
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "Contains": return "(strpos(" + a[0] + ", " + a[1] + ") > 0)";
                case "StartsWith": return "starts_with(" + a[0] + ", " + a[1] + ")";
                case "EndsWith": return "(right(" + a[0] + ", length(" + a[1] + ")) = " + a[1] + ")";
                default: throw new NotSupportedException("EF6Npgsql does not support the function " + e.Function.FullName + ".");
            }
        }

        // Constants go in as parameters, except in ORDER BY / GROUP BY where they are typed literals.
        private string Constant(object value, TypeUsage type)
        {
            if (!literals)
            {
                string name = "c" + parameterCount++;
                command.Parameters.Add(new NpgsqlParameter(name, DbType(type)) { Value = value });
                return "@" + name;
            }
            if (value is bool)
            {
                return (bool)value ? "TRUE" : "FALSE";
            }
            string text = value is DateTime
                ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            return "CAST('" + text.Replace("'", "''") + "' AS " + StoreType(type) + ")";
        }

        private T Bind<T>(string name, object row, Func<T> body)
        {
            object previous;
            bool had = variables.TryGetValue(name, out previous);
            variables[name] = row;
            try
            {
                return body();
            }
            finally
            {
                if (had)
                {
                    variables[name] = previous;
                }
                else
                {
                    variables.Remove(name);
                }
            }
        }

        private static Record Columns(EntityTypeBase type, string prefix)
        {
            var row = new Record();
            foreach (var property in type.Members.OfType<EdmProperty>())
            {
                row.Add(property.Name, prefix + Quote(property.Name));
            }
            return row;
        }

        private static string Table(DbExpressionBinding target)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            return Quote(set.Table ?? set.Name);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static PrimitiveTypeKind Kind(TypeUsage type)
        {
            return ((PrimitiveType)type.EdmType).PrimitiveTypeKind;
        }

        private static string StoreType(TypeUsage type)
        {
            switch (Kind(type))
            {
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Binary: return "bytea";
                default: throw new NotSupportedException("EF6Npgsql does not support the type " + type.EdmType.Name + ".");
            }
        }

        private static NpgsqlDbType DbType(TypeUsage type)
        {
            switch (Kind(type))
            {
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Int16: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.String: return NpgsqlDbType.Text;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                default: throw new NotSupportedException("EF6Npgsql does not support the type " + type.EdmType.Name + ".");
            }
        }
    }
}
