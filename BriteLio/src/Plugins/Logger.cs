/*
 * Forwards log messages to BriteLio.Logger along with the method that called the logging code,
 * found by walking the stack. Each level has an overload that picks the direct caller's frame and
 * one that lets a wrapper skip extra frames.
 */
namespace BriteLio.Plugins
{
    using System;
    using System.Diagnostics;

    public static class Logger
    {
        public static void Info(string s)
        {
            Info(s, 1);
        }

        public static void Info(string s, int frameIndex)
        {
            // Frame 0 is this method, so frameIndex + 1 skips it. Through Info(s), which passes 1,
            // frame 2 is the code that called Info(s); called directly with 0, frame 1 is its own
            // caller.
            StackFrame stack = new StackTrace().GetFrame(frameIndex + 1);

            BriteLio.Logger.Info(s, stack.GetMethod(), false);
        }
        public static void Debug(string s)
        {
            Debug(s, 1);
        }

        public static void Debug(string s, int frameIndex)
        {
            StackFrame stack = new StackTrace().GetFrame(frameIndex + 1);

            BriteLio.Logger.Debug(s, stack.GetMethod(), false);
        }

        public static void Warn(string s)
        {
            Warn(s, 1);
        }

        public static void Warn(string s, int frameIndex)
        {
            StackFrame stack = new StackTrace().GetFrame(frameIndex + 1);

            BriteLio.Logger.Warn(s, stack.GetMethod(), false);
        }

        public static void Error(string s)
        {
            Error(s, 1);
        }

        public static void Error(string s, int frameIndex)
        {
            StackFrame stack = new StackTrace().GetFrame(frameIndex + 1);

            // Unlike Info, Debug and Warn, the error overloads pass no third argument.
            BriteLio.Logger.Error(s, stack.GetMethod());
        }

        public static void Error(Exception e)
        {
            Error(e, 1);
        }

        public static void Error(Exception e, int frameIndex)
        {
            // Frames are counted the same way as in the string overloads.
            StackFrame stack = new StackTrace().GetFrame(frameIndex + 1);

            BriteLio.Logger.Error(e, stack.GetMethod());
        }

        /// <summary>
        /// Gets whether the logger is initiated or not
        /// </summary>
        public static bool IsInited => BriteLio.Logger.IsInited;

        /// <summary>
        /// Gets whether the logger is in a debug state or not
        /// </summary>
        public static bool IsDebug => BriteLio.Logger.EnableDebug;
    }
}
