/*
 * Builds PropertyChangedEventArgs from a lambda such as () => Title, taking the member name from
 * the expression body so renames are compiler-checked.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Teltera.SG.ProtocolReporter3.Controls.Extensions
{
    public static class PropertyExtensions
    {
        public static PropertyChangedEventArgs CreateChangeEventArgs<T>(this Expression<Func<T>> property)
        {
            var expression = property.Body as MemberExpression;
            return new PropertyChangedEventArgs(expression.Member.Name);
        }
    }
}
