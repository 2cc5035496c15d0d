// Stand-in for the controller client library: exception helpers and the trace they write to.
using System;

namespace DRAVEVIO.Robotics.Dcl
{
    public static class ExceptionHelp
    {
        public static void ReThrowException(object source, string method, Exception ex)
        {
            ReThrowException(source, method, ex, string.Empty);
        }

        public static void ReThrowException(object source, string method, Exception ex, string info)
        {
            throw new GeneralException((ReturnCodeRobAPI)ex.HResult, Describe(source, method, ex, info), ex);
        }

        public static void GenerateException(object source, string method, Exception ex)
        {
            if (ex is GeneralException)
            {
                ReThrowException(source, method, ex);
            }
            throw new GeneralException(ReturnCodeRobAPI.rrFSOtherError, Describe(source, method, ex, string.Empty), ex);
        }

        public static void HandleException(object source, string method, Exception ex)
        {
            HandleException(source, method, ex, string.Empty);
        }

        public static void HandleException(object source, string method, Exception ex, string info)
        {
            NetTrace.Write("Handled: " + Describe(source, method, ex, info) + "\n");
        }

        public static void TraceHandledSystemExceptions(object source, string method, Exception ex)
        {
            HandleException(source, method, ex, string.Empty);
        }

        public static void TraceHandledSystemExceptions(object source, string method, Exception ex, string info)
        {
            HandleException(source, method, ex, info);
        }

        static string Describe(object source, string method, Exception ex, string info)
        {
            string name = source is string ? (string)source : source.GetType().Name;
            return string.Format("[{0}].{1}: {2} {3}", name, method, ex.Message, info).TrimEnd();
        }
    }

    public static class NetTrace
    {
        public static void Write(string text)
        {
            Console.Error.Write(text);
        }
    }
}
