using System;

namespace DalsaNex.Resources.Exceptions {
    /// <summary>
    /// Raised when something is not recognized as an MIRINIA device or file.
    /// </summary>
    [Serializable()]
    class NotMIRINIAError : Exception {
        public NotMIRINIAError() : base() {
        }

        public NotMIRINIAError(string message) : base(message) {
        }

        public NotMIRINIAError(string message, Exception inner) : base(message, inner) {
        }

        /// <summary>
        /// This deserialization constructor passes nothing to base, so the message and inner
        /// exception are lost when serialized.
        /// </summary>
        protected NotMIRINIAError (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base() {
        }
    }
}
