/*
 * Exception whose Message is always the same fixed Chinese text, because no constructor accepts a
 * message.
 */
using System;

namespace LanroNo.DataModel
{
    public class FileCannotOpenException : Exception
    {
        public override string Message
        {
            get
            {
                return "文件无法打开，可能是因为它已经在另一个进程中打开，请关闭相关程序后再尝试";
            }
        }
    }
}
