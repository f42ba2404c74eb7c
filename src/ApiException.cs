/*
 * Exception types that carry a numeric code, a message and a data string. KnownApiException fixes
 * the code at 201 and the data at empty.
 */
using System;

namespace SolneRo
{
    class ApiException : Exception
    {
        public int Code { get; }
        public string Msg { get; }
        public string Data { get; }

        public ApiException(int code, string msg, string data):base(msg)
        {
            Code = code;
            Msg = msg;
            Data = data;
        }

        public override string ToString()
        {
            // Shows only the message, with no type name or stack trace.
            return Message;
        }
    }

    class KnownApiException : ApiException
    {
        public KnownApiException(string msg) : base(201, msg, "")
        {
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
