// Stand-in for the controller client library: the exception its calls throw, with the
// controller's return code (a ReturnCodeRobAPI) in HResult.
using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics
{
    public class GeneralException : Exception
    {
        public GeneralException(ReturnCodeRobAPI code, string message)
            : this(code, message, null)
        {
        }

        public GeneralException(ReturnCodeRobAPI code, string message, Exception inner)
            : base(message, inner)
        {
            HResult = (int)code;
        }
    }
}
