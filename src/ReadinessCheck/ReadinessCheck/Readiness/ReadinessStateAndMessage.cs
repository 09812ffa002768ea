/*
 * Collects error and info text fragments for a readiness control and returns them either as one
 * joined string or as a list of elements with a header in front. The constructor builds the three
 * header lists once from localized text. ReadinessState decides whether errors get the error
 * header or the warning header, while info messages always get the info header. ClearMessages
 * swaps in new message lists and leaves the headers, the state and the header flag as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReadinessCheck.Constants;
using ReadinessCheck.Resources;

namespace ReadinessCheck.Readiness
{
    /// <summary>
    /// Object to control the MessageArea, State and behavior of the ReadinessControls.
    /// </summary>
    public class ReadinessStateAndMessage
    {
        public ReadinessStateAndMessage()
        {
            AddHeadersAutomatically = true;
            // Each header list holds two new wrapper instances, so Union in the getters never
            // merges a header with a message and always keeps the header first.
            _errorHeaderList = GenerateHeaderWith(Localization.TP_RTB_HEADER_ERROR);
            _infoHeaderList = GenerateHeaderWith(Localization.TP_RTB_HEADER_INFO);
            _warningHeaderList = GenerateHeaderWith(Localization.TP_RTB_HEADER_WARNING);
            _errorMessage = new List<ReadinessMessageWrapper>();
            _infoMessage = new List<ReadinessMessageWrapper>();
        }

        public bool AddHeadersAutomatically { get; set; }


        /// <summary>
        /// Only Error or Warning States are showing this Message.
        /// </summary>
        public string ErrorMessage { get { return string.Join("", _errorMessage); } }

        /// <summary>
        /// Any State is showing this Message, Only Display info's make sense in, info should not in Success Message Display.
        /// </summary>
        public string InfoMessage { get { return string.Join("", _infoMessage); } }

        public ReadinessState ReadinessState { get; set; }

        /// <summary>
        /// Example: with the state set to Error, headers on and two messages, this returns four
        /// elements: the underlined error header, a line break, then both messages. In any state
        /// other than Error or Warning, no header is added.
        /// </summary>
        public List<ReadinessMessageWrapper> GetErrorMessageElements()
        {
            // only add Headers if we want.
            if (AddHeadersAutomatically && _errorMessage.Any())
            {
                if (ReadinessState == ReadinessState.Error)
                    return _errorHeaderList.Union(_errorMessage).ToList();
                if (ReadinessState == ReadinessState.Warning)
                    return _warningHeaderList.Union(_errorMessage).ToList();
            }

            // Returns the live internal list, not a copy, so changes made to it show up in
            // ErrorMessage.
            return _errorMessage;
        }

        public List<ReadinessMessageWrapper> GetInfoMessageElements()
        {
            // only add Headers if we want.
            if (AddHeadersAutomatically && _infoMessage.Any())
                return _infoHeaderList.Union(_infoMessage).ToList();
            return _infoMessage;
        }

        /// <summary>
        /// Replaces the lists instead of emptying them, so lists the getters returned earlier keep
        /// their old contents.
        /// </summary>
        public void ClearMessages()
        {
            _errorMessage = new List<ReadinessMessageWrapper>();
            _infoMessage = new List<ReadinessMessageWrapper>();
        }

        private List<ReadinessMessageWrapper> _errorMessage;
        private readonly List<ReadinessMessageWrapper> _errorHeaderList;
        private List<ReadinessMessageWrapper> _infoMessage;
        private readonly List<ReadinessMessageWrapper> _infoHeaderList;
        private readonly List<ReadinessMessageWrapper> _warningHeaderList;

        private List<ReadinessMessageWrapper> GenerateHeaderWith(string headerText)
        {
            return new List<ReadinessMessageWrapper>()
            {
                new ReadinessMessageWrapper()
                {
                    message = headerText,
                    isUnderlined = true
                },
                new ReadinessMessageWrapper()
                {
                    message = Environment.NewLine
                },
            };
        }


        /// <summary>
        /// InfoMessage and ErrorMessage join fragments with no separator, so any spacing or line
        /// breaks must be part of the text.
        /// </summary>
        public void AddInfoMessageElement(string text, bool isUnderlined = false)
        {
            _infoMessage.Add(new ReadinessMessageWrapper()
            {
                isUnderlined = isUnderlined,
                message = text
            });
        }

        public void AddErrorMessageElement(string text, bool isUnderlined = false)
        {
            _errorMessage.Add(new ReadinessMessageWrapper()
            {
                isUnderlined = isUnderlined,
                message = text
            });
        }
    }
}
