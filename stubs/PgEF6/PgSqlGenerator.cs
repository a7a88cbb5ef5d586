// Stand-in for an Entity Framework 6 provider for PostgreSQL (none can be had here): turns EF's
// command trees into PostgreSQL. Every relational node becomes a SELECT whose columns are the
// leaves of its element type, named c1..cn; a bound variable stands for the alias of that SELECT.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using Npgsql;

namespace PgEF6
{
    internal sealed class PgSqlGenerator
    {
        /// <summary>A row source: its alias, and the column of each leaf path of its element.</summary>
        sealed class Scope
        {
            public string Alias;
            public List<string> Paths;
            public List<string> Columns;
        }

        readonly List<KeyValuePair<string, Scope>> scopes = new List<KeyValuePair<string, Scope>>();
        readonly List<NpgsqlParameter> parameters;
        int aliases;

        PgSqlGenerator(List<NpgsqlParameter> parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>SQL for a query, insert, update or delete tree; constants of the last three go to parameters.</summary>
        public static string Generate(DbCommandTree tree, List<NpgsqlParameter> parameters)
        {
            var generator = new PgSqlGenerator(parameters);
            if (tree is DbQueryCommandTree query)
                return generator.Select(query.Query);
            if (tree is DbInsertCommandTree insert)
                return generator.Insert(insert);
            if (tree is DbUpdateCommandTree update)
                return generator.Update(update);
            if (tree is DbDeleteCommandTree delete)
                return generator.Delete(delete);
            throw new NotSupportedException(tree.GetType().Name);
        }

        // ---------------------------------------------------------------- modifications

        bool dml;

        Scope TargetScope(DbExpressionBinding target, out string table)
        {
            dml = true;
            table = Quote(TableName(((DbScanExpression)target.Expression).Target));
            return Push(target.VariableName, TableScope(table, ElementType(target.Expression)));
        }

        string Insert(DbInsertCommandTree tree)
        {
            string table;
            TargetScope(tree.Target, out table);
            var columns = tree.SetClauses.Cast<DbSetClause>().Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name)).ToList();
            var values = tree.SetClauses.Cast<DbSetClause>().Select(c => Scalar(c.Value)).ToList();
            string sql = columns.Count == 0 ? "INSERT INTO " + table + " DEFAULT VALUES"
                : "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")";
            return sql + Returning(tree.Returning);
        }

        string Update(DbUpdateCommandTree tree)
        {
            string table;
            TargetScope(tree.Target, out table);
            var sets = tree.SetClauses.Cast<DbSetClause>().Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Scalar(c.Value));
            return "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + Scalar(tree.Predicate) + Returning(tree.Returning);
        }

        string Delete(DbDeleteCommandTree tree)
        {
            string table;
            TargetScope(tree.Target, out table);
            return "DELETE FROM " + table + " WHERE " + Scalar(tree.Predicate);
        }

        string Returning(DbExpression returning)
        {
            if (returning == null)
                return "";
            var row = (DbNewInstanceExpression)returning;
            var members = ((RowType)row.ResultType.EdmType).Properties;
            return " RETURNING " + string.Join(", ", row.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(members[i].Name)));
        }

        // ---------------------------------------------------------------- types and names

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static string TableName(EntitySetBase set)
        {
            var entitySet = set as EntitySet;
            return entitySet != null && entitySet.Table != null ? entitySet.Table : set.Name;
        }

        static EdmType ElementType(DbExpression relation)
        {
            return ((CollectionType)relation.ResultType.EdmType).TypeUsage.EdmType;
        }

        /// <summary>The leaf paths of a type, in column order: "" for a primitive, ".A.B" below a row.</summary>
        static List<string> Leaves(EdmType type)
        {
            var leaves = new List<string>();
            AddLeaves(type, "", leaves);
            return leaves;
        }

        static void AddLeaves(EdmType type, string path, List<string> leaves)
        {
            var structural = type as StructuralType;
            if (structural == null)
            {
                leaves.Add(path);
                return;
            }
            foreach (EdmProperty property in structural.Members.OfType<EdmProperty>())
                AddLeaves(property.TypeUsage.EdmType, path + "." + property.Name, leaves);
        }

        static bool IsPrimitive(TypeUsage type)
        {
            return type.EdmType is PrimitiveType || type.EdmType is EnumType;
        }

        static string StoreType(TypeUsage type)
        {
            var primitive = type.EdmType as PrimitiveType;
            return PgProviderManifest.StoreTypeName(primitive == null ? PrimitiveTypeKind.Int32 : primitive.PrimitiveTypeKind);
        }

        // ---------------------------------------------------------------- scopes

        Scope TableScope(string table, EdmType element)
        {
            var paths = Leaves(element);
            return new Scope { Alias = table, Paths = paths, Columns = paths.Select(p => Quote(p.Substring(1))).ToList() };
        }

        Scope Push(string variable, Scope scope)
        {
            scopes.Add(new KeyValuePair<string, Scope>(variable, scope));
            return scope;
        }

        void Pop(int count = 1)
        {
            scopes.RemoveRange(scopes.Count - count, count);
        }

        Scope Find(string variable)
        {
            for (int i = scopes.Count - 1; i >= 0; i--)
                if (scopes[i].Key == variable)
                    return scopes[i].Value;
            throw new InvalidOperationException("Unknown variable " + variable);
        }

        /// <summary>"FROM" item for a relational expression: a table or a parenthesized SELECT, with a new alias.</summary>
        Scope Source(DbExpression relation, out string from)
        {
            string alias = "t" + (++aliases);
            if (relation is DbScanExpression scan)
            {
                Scope table = TableScope(Quote(TableName(scan.Target)), ElementType(scan));
                from = table.Alias + " AS " + alias;
                return new Scope { Alias = alias, Paths = table.Paths, Columns = table.Columns };
            }
            from = "(" + Select(relation) + ") AS " + alias;
            return SubqueryScope(alias, ElementType(relation));
        }

        static Scope SubqueryScope(string alias, EdmType element)
        {
            var paths = Leaves(element);
            return new Scope { Alias = alias, Paths = paths, Columns = paths.Select((p, i) => "c" + (i + 1)).ToList() };
        }

        Scope Bind(DbExpressionBinding binding, out string from)
        {
            return Push(binding.VariableName, Source(binding.Expression, out from));
        }

        static string Columns(Scope scope)
        {
            return string.Join(", ", scope.Columns.Select((c, i) => scope.Alias + "." + c + " AS c" + (i + 1)));
        }

        static string Columns(IEnumerable<string> values)
        {
            return string.Join(", ", values.Select((v, i) => v + " AS c" + (i + 1)));
        }

        // ---------------------------------------------------------------- relational expressions

        /// <summary>A SELECT whose columns c1..cn are the leaves of the element type of the expression.</summary>
        string Select(DbExpression e)
        {
            string from, sql;
            Scope scope;
            switch (e)
            {
                case DbFilterExpression filter:
                    scope = Bind(filter.Input, out from);
                    sql = "SELECT " + Columns(scope) + " FROM " + from + " WHERE " + Scalar(filter.Predicate);
                    Pop();
                    return sql;
                case DbProjectExpression project:
                    Bind(project.Input, out from);
                    sql = "SELECT " + Columns(Flatten(project.Projection)) + " FROM " + from;
                    Pop();
                    return sql;
                case DbSortExpression sort:
                    scope = Bind(sort.Input, out from);
                    sql = "SELECT " + Columns(scope) + " FROM " + from + OrderBy(sort.SortOrder);
                    Pop();
                    return sql;
                case DbLimitExpression limit when limit.Argument is DbSortExpression sorted:
                    scope = Bind(sorted.Input, out from);
                    sql = "SELECT " + Columns(scope) + " FROM " + from + OrderBy(sorted.SortOrder) + " LIMIT " + Scalar(limit.Limit);
                    Pop();
                    return sql;
                case DbLimitExpression limit:
                    scope = Source(limit.Argument, out from);
                    return "SELECT " + Columns(scope) + " FROM " + from + " LIMIT " + Scalar(limit.Limit);
                case DbSkipExpression skip:
                    scope = Bind(skip.Input, out from);
                    sql = "SELECT " + Columns(scope) + " FROM " + from + OrderBy(skip.SortOrder) + " OFFSET " + Scalar(skip.Count);
                    Pop();
                    return sql;
                case DbDistinctExpression distinct:
                    scope = Source(distinct.Argument, out from);
                    return "SELECT DISTINCT " + Columns(scope) + " FROM " + from;
                case DbJoinExpression join:
                    return Pair(join.Left, join.Right, join.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT JOIN "
                        : join.ExpressionKind == DbExpressionKind.FullOuterJoin ? " FULL JOIN " : " INNER JOIN ", join.JoinCondition);
                case DbCrossJoinExpression cross:
                    return CrossJoin(cross);
                case DbApplyExpression apply when apply.ExpressionKind == DbExpressionKind.OuterApply:
                    return Pair(apply.Input, apply.Apply, " LEFT JOIN LATERAL ", DbExpressionBuilder.True);
                case DbApplyExpression apply:
                    return Pair(apply.Input, apply.Apply, " CROSS JOIN LATERAL ", null);
                case DbGroupByExpression group:
                    return GroupBy(group);
                case DbUnionAllExpression union:
                    return "(" + Select(union.Left) + ") UNION ALL (" + Select(union.Right) + ")";
                case DbIntersectExpression intersect:
                    return "(" + Select(intersect.Left) + ") INTERSECT (" + Select(intersect.Right) + ")";
                case DbExceptExpression except:
                    return "(" + Select(except.Left) + ") EXCEPT (" + Select(except.Right) + ")";
                case DbNewInstanceExpression collection:
                    if (collection.Arguments.Count == 0)
                        return "SELECT " + Columns(Leaves(ElementType(collection)).Select(l => "NULL")) + " WHERE FALSE";
                    return string.Join(" UNION ALL ", collection.Arguments.Select(a => "SELECT " + Columns(Flatten(a))));
                default:
                    scope = Source(e, out from);
                    return "SELECT " + Columns(scope) + " FROM " + from;
            }
        }

        string OrderBy(IList<DbSortClause> keys)
        {
            // Nulls sort as the lowest values.
            return " ORDER BY " + string.Join(", ", keys.Select(k => Scalar(k.Expression) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")));
        }

        /// <summary>Two bound inputs side by side: a join on a condition, or a lateral join for an apply.</summary>
        string Pair(DbExpressionBinding left, DbExpressionBinding right, string kind, DbExpression condition)
        {
            string leftFrom, rightFrom;
            Scope l = Bind(left, out leftFrom);
            Scope r = Bind(right, out rightFrom);
            string sql = "SELECT " + Columns(Qualified(l).Concat(Qualified(r))) + " FROM " + leftFrom + kind + rightFrom
                + (condition == null ? "" : " ON " + Scalar(condition));
            Pop(2);
            return sql;
        }

        string CrossJoin(DbCrossJoinExpression cross)
        {
            var froms = new List<string>();
            var columns = new List<string>();
            foreach (DbExpressionBinding input in cross.Inputs)
            {
                string from;
                columns.AddRange(Qualified(Bind(input, out from)));
                froms.Add(from);
            }
            Pop(cross.Inputs.Count);
            return "SELECT " + Columns(columns) + " FROM " + string.Join(" CROSS JOIN ", froms);
        }

        string GroupBy(DbGroupByExpression group)
        {
            string from;
            Scope scope = Source(group.Input.Expression, out from);
            Push(group.Input.VariableName, scope);
            Push(group.Input.GroupVariableName, scope);
            var keys = group.Keys.Select(Scalar).ToList();
            var values = keys.Concat(group.Aggregates.Select(Aggregate)).ToList();
            string sql = "SELECT " + Columns(values) + " FROM " + from + (keys.Count > 0 ? " GROUP BY " + string.Join(", ", keys) : "");
            Pop(2);
            return sql;
        }

        string Aggregate(DbAggregate aggregate)
        {
            var function = aggregate as DbFunctionAggregate;
            if (function == null)
                throw new NotSupportedException(aggregate.GetType().Name);
            string name = function.Function.Name;
            string sql = (name == "Count" || name == "BigCount" ? "count" : name.ToLowerInvariant()) + "("
                + (function.Distinct ? "DISTINCT " : "") + string.Join(", ", function.Arguments.Select(Scalar)) + ")";
            return "CAST(" + sql + " AS " + StoreType(function.ResultType) + ")";
        }

        static IEnumerable<string> Qualified(Scope scope)
        {
            return scope.Columns.Select(c => scope.Alias + "." + c);
        }

        // ---------------------------------------------------------------- scalar expressions

        /// <summary>The leaf values of an expression, in the column order of its type.</summary>
        List<string> Flatten(DbExpression e)
        {
            if (IsPrimitive(e.ResultType))
                return new List<string> { Scalar(e) };
            if (e is DbNewInstanceExpression instance)
                return instance.Arguments.SelectMany(Flatten).ToList();
            if (e is DbNullExpression)
                return Leaves(e.ResultType.EdmType).Select(l => "NULL").ToList();
            string path;
            Scope scope = Resolve(e, out path);
            var values = new List<string>();
            for (int i = 0; i < scope.Paths.Count; i++)
                if (scope.Paths[i] == path || scope.Paths[i].StartsWith(path + ".", StringComparison.Ordinal))
                    values.Add(scope.Alias + "." + scope.Columns[i]);
            return values;
        }

        /// <summary>The scope of the variable under a chain of property accesses, and the chain's path.</summary>
        Scope Resolve(DbExpression e, out string path)
        {
            path = "";
            while (e is DbPropertyExpression property)
            {
                path = "." + property.Property.Name + path;
                e = property.Instance;
            }
            if (e is DbVariableReferenceExpression variable)
                return Find(variable.VariableName);
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        string Scalar(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression constant:
                    return Constant(constant);
                case DbNullExpression _:
                    return IsPrimitive(e.ResultType) ? "CAST(NULL AS " + StoreType(e.ResultType) + ")" : "NULL";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbPropertyExpression _:
                case DbVariableReferenceExpression _:
                    string path;
                    Scope scope = Resolve(e, out path);
                    int index = scope.Paths.IndexOf(path);
                    if (index < 0)
                        throw new InvalidOperationException("Unknown column " + path);
                    return scope.Alias + "." + scope.Columns[index];
                case DbComparisonExpression comparison:
                    return "(" + Scalar(comparison.Left) + Comparison(comparison.ExpressionKind) + Scalar(comparison.Right) + ")";
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + string.Join(" AND ", Flatten(isNull.Argument).Select(v => v + " IS NULL")) + ")";
                case DbLikeExpression like:
                    return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern)
                        + (like.Escape is DbNullExpression ? "" : " ESCAPE " + Scalar(like.Escape)) + ")";
                case DbArithmeticExpression arithmetic:
                    return Arithmetic(arithmetic);
                case DbCaseExpression @case:
                    return "CASE" + string.Concat(@case.When.Select((w, i) => " WHEN " + Scalar(w) + " THEN " + Scalar(@case.Then[i])))
                        + " ELSE " + Scalar(@case.Else) + " END";
                case DbCastExpression cast:
                    return "CAST(" + Scalar(cast.Argument) + " AS " + StoreType(cast.ResultType) + ")";
                case DbFunctionExpression function:
                    return Function(function);
                case DbIsEmptyExpression isEmpty:
                    return "(NOT EXISTS (" + Select(isEmpty.Argument) + "))";
                case DbElementExpression element:
                    return "(" + Select(element.Argument) + ")";
                default:
                    if (e.ResultType.EdmType is CollectionType)
                        return "(" + Select(e) + ")";
                    throw new NotSupportedException(e.ExpressionKind.ToString());
            }
        }

        static string Comparison(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return " = ";
                case DbExpressionKind.NotEquals: return " <> ";
                case DbExpressionKind.LessThan: return " < ";
                case DbExpressionKind.LessThanOrEquals: return " <= ";
                case DbExpressionKind.GreaterThan: return " > ";
                default: return " >= ";
            }
        }

        string Arithmetic(DbArithmeticExpression e)
        {
            if (e.ExpressionKind == DbExpressionKind.UnaryMinus)
                return "(-" + Scalar(e.Arguments[0]) + ")";
            string op = e.ExpressionKind == DbExpressionKind.Plus ? " + " : e.ExpressionKind == DbExpressionKind.Minus ? " - "
                : e.ExpressionKind == DbExpressionKind.Multiply ? " * " : e.ExpressionKind == DbExpressionKind.Divide ? " / " : " % ";
            return "(" + Scalar(e.Arguments[0]) + op + Scalar(e.Arguments[1]) + ")";
        }

        string Function(DbFunctionExpression e)
        {
            var args = e.Arguments.Select(Scalar).ToList();
            switch (e.Function.Name)
            {
                case "ToUpper": return "upper(" + args[0] + ")";
                case "ToLower": return "lower(" + args[0] + ")";
                case "Length": return "char_length(" + args[0] + ")";
                case "Trim": return "btrim(" + args[0] + ")";
                case "LTrim": return "ltrim(" + args[0] + ")";
                case "RTrim": return "rtrim(" + args[0] + ")";
                case "Concat": return "(" + args[0] + " || " + args[1] + ")";
                case "Contains": return "(strpos(" + args[0] + ", " + args[1] + ") > 0)";
                case "StartsWith": return "(strpos(" + args[0] + ", " + args[1] + ") = 1)";
                case "EndsWith": return "(right(" + args[0] + ", char_length(" + args[1] + ")) = " + args[1] + ")";
                case "IndexOf": return "strpos(" + args[1] + ", " + args[0] + ")";
                case "Substring": return "substr(" + args[0] + ", " + args[1] + ", " + args[2] + ")";
                case "Replace": return "replace(" + args[0] + ", " + args[1] + ", " + args[2] + ")";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                // Canonical functions not listed here, such as date parts, Abs or Round, throw in
                // this stub, while Npgsql's provider translates them to PostgreSQL.
                default: throw new NotSupportedException("Function " + e.Function.FullName);
            }
        }

        string Constant(DbConstantExpression e)
        {
            if (dml)
            {
                var parameter = PgProviderServices.CreateParameter("p" + parameters.Count, e.ResultType, e.Value);
                parameters.Add(parameter);
                return "@" + parameter.ParameterName;
            }
            switch (e.Value)
            {
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "TRUE" : "FALSE";
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case DateTime d: return "TIMESTAMP '" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'";
                case IFormattable f: return "CAST(" + f.ToString(null, CultureInfo.InvariantCulture) + " AS " + StoreType(e.ResultType) + ")";
                default: return "CAST('" + e.Value.ToString().Replace("'", "''") + "' AS " + StoreType(e.ResultType) + ")";
            }
        }
    }
}
