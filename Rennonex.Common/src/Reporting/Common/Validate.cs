using System;
using System.Text.RegularExpressions;

namespace Rennonex.Common.Reporting.Common
{
    /// <summary>Pattern a ticket property must match; Failure is the message reported otherwise.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class Validate : Attribute
    {
        public Validate(string expression, string failure)
        {
            Expression = new Regex(expression);
            Failure = failure;
        }

        public Regex Expression { get; }

        public string Failure { get; }
    }
}
