// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using DotEntity.Providers;

namespace DotEntity
{
    /// <summary>
    /// Turns a filter lambda into a SQL condition. Members of the entity parameter become columns;
    /// everything that does not depend on the parameter is evaluated and bound as @pN.
    /// </summary>
    internal sealed class WhereTranslator
    {
        private readonly EntityMap map;

        private readonly IDatabaseProvider provider;

        private readonly ParameterExpression parameter;

        private readonly List<object> values;

        public WhereTranslator(EntityMap map, IDatabaseProvider provider, ParameterExpression parameter, List<object> values)
        {
            this.map = map;
            this.provider = provider;
            this.parameter = parameter;
            this.values = values;
        }

        /// <summary>Translates an expression that yields a bool.</summary>
        public string Condition(Expression expression)
        {
            if (!this.DependsOnParameter(expression))
            {
                return (bool)Evaluate(expression) ? "1 = 1" : "1 = 0";
            }

            switch (expression.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                    var logical = (BinaryExpression)expression;
                    string op = expression.NodeType == ExpressionType.AndAlso ? " AND " : " OR ";
                    return "(" + this.Condition(logical.Left) + op + this.Condition(logical.Right) + ")";
                case ExpressionType.Not:
                    return "NOT (" + this.Condition(((UnaryExpression)expression).Operand) + ")";
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                    return this.Comparison((BinaryExpression)expression);
                case ExpressionType.Convert:
                    return this.Condition(((UnaryExpression)expression).Operand);
                case ExpressionType.MemberAccess:
                    return this.Operand(expression) + " = 1";
            }

            throw new NotSupportedException("Filter not supported: " + expression);
        }

        private string Comparison(BinaryExpression expression)
        {
            string op;
            switch (expression.NodeType)
            {
                case ExpressionType.Equal: op = " = "; break;
                case ExpressionType.NotEqual: op = " <> "; break;
                case ExpressionType.LessThan: op = " < "; break;
                case ExpressionType.LessThanOrEqual: op = " <= "; break;
                case ExpressionType.GreaterThan: op = " > "; break;
                default: op = " >= "; break;
            }

            bool isEquality = expression.NodeType == ExpressionType.Equal || expression.NodeType == ExpressionType.NotEqual;
            string nullCheck = expression.NodeType == ExpressionType.Equal ? " IS NULL" : " IS NOT NULL";
            if (isEquality && this.IsNull(expression.Right))
            {
                return this.Operand(expression.Left) + nullCheck;
            }

            if (isEquality && this.IsNull(expression.Left))
            {
                return this.Operand(expression.Right) + nullCheck;
            }

            return this.Operand(expression.Left) + op + this.Operand(expression.Right);
        }

        /// <summary>Translates a value: a column of the entity or a bound parameter.</summary>
        private string Operand(Expression expression)
        {
            if (!this.DependsOnParameter(expression))
            {
                this.values.Add(Evaluate(expression));
                return "@p" + (this.values.Count - 1);
            }

            if (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked)
            {
                return this.Operand(((UnaryExpression)expression).Operand);
            }

            if (expression is MemberExpression member && Unwrap(member.Expression) == this.parameter)
            {
                var column = this.map.Find(member.Member.Name)
                    ?? throw new NotSupportedException(member.Member.Name + " is not a mapped column of " + this.map.TableName + ".");
                return this.provider.QuoteIdentifier(column.Name);
            }

            throw new NotSupportedException("Filter value not supported: " + expression);
        }

        private bool IsNull(Expression expression)
        {
            return !this.DependsOnParameter(expression) && Evaluate(expression) == null;
        }

        private bool DependsOnParameter(Expression expression)
        {
            var finder = new ParameterFinder(this.parameter);
            finder.Visit(expression);
            return finder.Found;
        }

        private static Expression Unwrap(Expression expression)
        {
            while (expression != null && (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.TypeAs))
            {
                expression = ((UnaryExpression)expression).Operand;
            }

            return expression;
        }

        /// <summary>Evaluates a parameter-free expression; constants and closure fields are read directly.</summary>
        private static object Evaluate(Expression expression)
        {
            if (expression is ConstantExpression constant)
            {
                return constant.Value;
            }

            if (expression is MemberExpression member && member.Expression is ConstantExpression owner && member.Member is FieldInfo field)
            {
                return field.GetValue(owner.Value);
            }

            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            private readonly ParameterExpression parameter;

            public ParameterFinder(ParameterExpression parameter)
            {
                this.parameter = parameter;
            }

            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                this.Found |= node == this.parameter;
                return node;
            }
        }
    }
}
