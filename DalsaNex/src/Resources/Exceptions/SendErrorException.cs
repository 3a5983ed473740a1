/*
 * Exception type that carries no message and no inner exception.
 */
using System;

namespace DalsaNex.Resources.Exceptions {
    class SendErrorException: Exception {
        public SendErrorException() { }
    }
}
