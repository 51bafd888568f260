using System;

namespace COSystemLib.Base
{
    /// <summary>
    /// The status of a call: Code (100 means success, negative values are errors) and Summary,
    /// the error message. The web service returns it, so it stays a plain serializable class.
    /// </summary>
    [Serializable]
    public class ReturnCode
    {
        public int Code;
        public string Summary;
    }
}
