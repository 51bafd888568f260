using System;

namespace COSystemLib.Base
{
    public class PublicFuction
    {
        /// <summary>
        /// Reports a status code and its summary on standard error, the host's log.
        /// </summary>
        public static void PopMsg(ReturnCode rtCode)
        {
            Console.Error.WriteLine("ReturnCode " + rtCode.Code + ": " + rtCode.Summary);
        }
    }
}
