using Cyrarix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyrarix.Common.Resource;

namespace Cyrarix.Common.ExceptionHandling
{
    /// <summary>
    /// Base class for all custom CCS exceptions.
    /// </summary>
    /// <remarks>
    /// The category, the error code and the optional external error code are used to build
    /// a localized error message and a numeric error code string.
    /// </remarks>
    public abstract class CCSBaseException : Exception
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        #region public properties

        /// <summary>
        /// Defines the exception category.
        /// Will be used to call the resourcefile containing error messages.
        /// </summary>
        public virtual string ErrorCategory
        {
            get
            {
                // Category is the class name up to the last "Exception", matched ignoring case.
                // DatabaseException gives Database, and PublishingServiceException would give
                // PublishingService unless overridden.
                string exClassName = this.GetType().Name;
                int indexOfExceptionString =
                    exClassName.LastIndexOf("Exception", StringComparison.OrdinalIgnoreCase);
                // Both -1 (no "Exception" in the name) and 0 (the word only at the start of the
                // name) fall back to Unknown.
                if (indexOfExceptionString <= 0)
                {
                    return "Unknown";
                }
                return exClassName.Substring(0, indexOfExceptionString);
            }
        }

        /// <summary>
        /// Numeric code of the exception category.
        /// </summary>
        public virtual int ErrorCategoryCode
        {
            get
            {
                ErrorCategories errorCategoryCode = ErrorCategories.UnknownException;

                // Uses the full class name rather than ErrorCategory, so overriding ErrorCategory
                // leaves this code unchanged. The name must match an ErrorCategories member
                // exactly, including case, or UnknownException is used.
                string exClassName = this.GetType().Name;
                // Check if class naming is correct.
                if (Enum.GetNames(typeof(ErrorCategories)).Contains(exClassName))
                {
                    errorCategoryCode = (ErrorCategories)Enum.Parse(typeof(ErrorCategories), exClassName);                    
                }
                return (int)errorCategoryCode;
            }
          
        }

        /// <summary>
        /// Localized Error Categorystring.
        /// </summary>
        public string ErrorCategoryString
        {
            get
            {
               return GetErrorCategoryString();
            }
        }
        

        /// <summary>
        /// Represents the exception specified errorCode.
        /// </summary>
        public int ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the ErrorCode string with leading zeros.
        /// The full errorcode will be up to 12 chars long and will look like this:
        /// Category-0006    Errorcode-0025      ErrorCodeExtended-0888
        /// =>            000600250888
        /// </summary>
        public string ErrorCodeString
        {
            get
            {
                // Each part is left-padded to four digits but never truncated. A value of five or
                // more digits makes the string longer than 12 characters, and the parts no longer
                // split at fixed widths.
                string errorCategoryCode = this.ErrorCategoryCode.ToString();
                while (errorCategoryCode.Length < 4)
                {
                    errorCategoryCode = "0" + errorCategoryCode;
                }

                string errorCodeString = this.ErrorCode.ToString();
                while (errorCodeString.Length < 4)
                {
                    errorCodeString = "0" + errorCodeString;
                }

                // Without an external code the result has only two parts. For example, category 6
                // and code 25 give 00060025.
                string externalErrorCodeString = String.Empty;
                if (this.ExternalErrorCode.HasValue)
                {
                    externalErrorCodeString = this.ExternalErrorCode.ToString();
                    while (externalErrorCodeString.Length < 4)
                    {
                        externalErrorCodeString = "0" + externalErrorCodeString;
                    }
                }

                return errorCategoryCode + errorCodeString + externalErrorCodeString;
            }
        }

        /// <summary>
        /// List containing element to be inserted into the message on the {0} placeholder.
        /// </summary>
        public List<string> ErrorElements
        {
            get;
            set;
        }

        public string ErrorMessageString
        {
            get
            {
                return GetErrorMessageString();
            }
        }

        /// <summary>
        /// Represents an extended error code for each exception. Can be used to handle errors in a more detailed way.
        /// </summary>
        public int? ExternalErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Localized string containing Error Category and Error Code if not null or empty.
        /// </summary>
        public override string Message
        {
            get
            {
                // Falls back to the plain Exception message whenever no localized message is
                // found. A missing category alone only drops the prefix.
                string originalMessage = base.Message;
                string errorCategoryString = GetErrorCategoryString();
                string errorMessageString = GetErrorMessageString();


                if (string.IsNullOrEmpty(errorMessageString))
                {
                    return originalMessage;
                }
                else if (string.IsNullOrEmpty(errorCategoryString))
                {
                    return (errorMessageString);
                }
                else
                {
                    return string.Format("{0}: {1}",
                        errorCategoryString,
                        errorMessageString);
                }
            }

        }

        public override string ToString()
        {
            string ret = base.ToString();
            try
            {
                // If building Message throws, the unlocalized base text is still returned and the
                // failure is logged.
                ret = this.Message + "\n" + ret;
            }
            catch (Exception ex)
            {
                logger.Warn(ex.ToString());
            }
            return ret;
        }

        #endregion

        #region private methods

        private string GetErrorCategoryString()
        {
            //Error Category
            string resourceKey = string.Format("ERROR_{0}", this.ErrorCategory);
            string errorCategoryKeyString;

            try
            {
                // GetString returns null for an absent key, which Message treats like a failed
                // lookup. Exceptions are logged and also mapped to null.
                errorCategoryKeyString =
                    ErrorLocalization.ResourceManager.GetString(resourceKey);
            }
            catch (Exception ex)
            {
                logger.Warn(string.Format("Couldn't localize error category '{0}'.",
                                           resourceKey));
                logger.Warn(ex.ToString());
                return null;
            }
            return errorCategoryKeyString;
        }

        private string GetErrorMessageString()
        {
            //Resource Category
            string resourceKey = string.Format("ERROR_{0}_{1}",
                                           this.ErrorCategory,
                                           this.ErrorCode);
            string errorMessageString;
            //Error Message
            try
            {
                errorMessageString =
                    ErrorLocalization.ResourceManager.GetString(resourceKey);

                // Resolve placeholders.
                if (errorMessageString != null &&
                   this.ErrorElements != null &&
                   ErrorElements.Count > 0 &&
                   errorMessageString.Contains("{0}"))
                {
                    // With {1} present, elements replace {0}, {1}, ... by position using plain
                    // text replacement. Extra elements are ignored and unmatched placeholders stay
                    // literal.
                    if (errorMessageString.Contains("{1}"))
                    {
                        for (int i = 0; i < ErrorElements.Count; i++)
                        {
                            errorMessageString = errorMessageString.Replace("{" + i + "}", ErrorElements[i]);
                        }
                    }
                    else
                    {
                        // A lone {0} receives all elements joined. For example, elements a and b
                        // give "a, b". More than ten elements are replaced by a fixed note.
                        string placeHolder = string.Join(", ", this.ErrorElements.ToArray());
                        if (ErrorElements.Count > 10)
                        {
                            placeHolder = "More then 10 elements.";
                        }
                        // string.Format throws on stray braces, or on {2} and above without {1}.
                        // The catch then returns null, and Message falls back to the base text.
                        errorMessageString = string.Format(errorMessageString, placeHolder);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(string.Format("Couldn't localize error message '{0}'.",
                                           resourceKey));
                logger.Warn(ex.ToString());
                return null;
            }
            return errorMessageString;
        }

        #endregion
    }
}
