using System.Collections.Generic;
using System.Linq;
using Rennonex.Common.Reporting.Common;

namespace Rennonex.Common.Reporting.OpenSupports
{
    /// <summary>
    /// A ticket that can be submitted to the HelpDesk website.
    /// </summary>
    public class OpenSupportsTicket
    {
        /// <summary>
        /// The email field constant. 
        /// </summary>
        public const string FieldEmail = "email";

        /// <summary>
        /// The title field constant. 
        /// </summary>
        public const string FieldTitle = "title";

        /// <summary>
        /// The content field constant. 
        /// </summary>
        public const string FieldContent = "content";

        /// <summary>
        /// The department field constant.  
        /// </summary>
        public const string FieldDepartmentId = "departmentId";

        /// <summary>
        /// The language field constant. 
        /// </summary>
        public const string FieldLanguage = "language";

        /// <summary>
        /// The file field constant. 
        /// </summary>
        public const string FieldFile = "file";

        /// <summary>
        /// The User Id field constant. 
        /// </summary>
        public const string FieldUserId = "csrf_userid";

        /// <summary>
        /// The Token field constant.
        /// </summary>
        public const string FieldToken = "csrf_token";

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the department identifier.
        /// </summary>
        public OpenSupportsDepartments DepartmentId { get; set; }

        /// <summary>
        /// Gets or sets the e-mail address.
        /// </summary>
        /// <remarks>Set's the email address for ticket submission.</remarks>
        [Validate(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$", "It is necessary to provide a valid email")]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the attachment.
        /// </summary>
        public OpenSupportsAttachment Attachment { get; set; }

        /// <summary>
        /// Validates the ticket.
        /// </summary>
        /// <param name="failures">Validation failures.</param>
        /// <returns>Validation results.</returns>
        public bool Validate(out string[] failures)
        {
            // The ticket starts valid and turns invalid on the first property whose value fails
            // its Validate pattern.
            bool result = true;
            List<string> fails;
            
            fails = new List<string>();
            // Each public property is paired with each Validate attribute it carries, so one
            // property with two attributes is checked twice. Only failing pairs yield their
            // failure text. The property value is cast to string, so a validated property must be
            // a string. A null value passed to Regex.IsMatch throws ArgumentNullException rather
            // than counting as a failure.
            foreach (string failure in GetType().GetProperties()
                                        .SelectMany(p => p.GetCustomAttributes(typeof(Validate), false).Cast<Validate>(), (p, a) => new { propertyInfo = p, validate = a })
                                        .Where(e => !e.validate.Expression.IsMatch((string)e.propertyInfo.GetValue(this, null)))
                                        .Select(e => e.validate.Failure))
            {
                result = false;
                // A failing rule whose failure text is null or empty still makes the result false
                // but adds nothing to the list. The returned array can therefore be empty even
                // when validation fails.
                if (string.IsNullOrEmpty(failure)) continue;
                
                fails.Add(failure);
            }
            
            // When every rule passes, failures is an empty array rather than null, so callers can
            // enumerate it without a null check.
            failures = fails.ToArray();
            return result;
        }
    }
}
