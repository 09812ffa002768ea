namespace Cyrarix.Common.DTOs
{
    /// <summary>
    /// The answer of every REST operation. Value carries an int (progress) or a string (a
    /// message or serialised XML); XmlSerializer writes its xsi:type, so the client reads back
    /// the same type and casts it.
    /// </summary>
    public class ResponseModel
    {
        private string errorMessage;

        public ResponseModel()
        {
            Success = true;
        }

        public bool Success { get; set; }

        /// <summary>
        /// Setting a message marks the response as failed; most catch blocks set only this.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                if (!string.IsNullOrEmpty(value))
                {
                    Success = false;
                }
            }
        }

        public object Value { get; set; }
    }
}
