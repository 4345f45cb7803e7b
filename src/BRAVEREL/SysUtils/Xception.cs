using System;

namespace Braverel.SysUtils
{
    public static class Xception
    {
        /// <summary>
        /// The message of the exception and of each inner exception, one a line.
        /// </summary>
        public static string Traverse(Exception e_)
        {
            string message_ = e_.Message;

            for (Exception inner_ = e_.InnerException; null != inner_; inner_ = inner_.InnerException)
            {
                message_ += Environment.NewLine + inner_.Message;
            }

            return message_;
        }
    }
}
