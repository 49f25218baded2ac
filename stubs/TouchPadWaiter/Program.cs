// Stand-in for the process that waits for SetThinkTouchPad's Support or State answer. Under Mono a
// named map or event is seen only inside the process that made it, so this one makes the job's
// event, runs SetThinkTouchPad's entry point in its own process, then reads and prints the map.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Threading;

namespace TouchPadWaiter
{
    class Program
    {
        static int Main(string[] args)
        {
            string job = args.Length > 0 ? args[0] : "";
            bool support = string.Compare(job, "Support", true) == 0;
            if (!support && string.Compare(job, "State", true) != 0)
            {
                Console.Error.WriteLine("usage: TouchPadWaiter.exe Support|State");
                return 2;
            }

            using (EventWaitHandle evt = new EventWaitHandle(false, EventResetMode.AutoReset, support ? "SupportStateEvent" : "GetStateEvent"))
            {
                Assembly.Load("SetThinkTouchPad").EntryPoint.Invoke(null, new object[] { new[] { job } });
                if (!evt.WaitOne(10000))
                {
                    Console.Error.WriteLine("SetThinkTouchPad set no event");
                    return 1;
                }
            }

            using (MemoryMappedFile mmf = MemoryMappedFile.OpenExisting(support ? "TouchpadSupportState" : "TouchpadState"))
            using (MemoryMappedViewStream stream = mmf.CreateViewStream())
            {
                Console.WriteLine(new BinaryReader(stream).ReadString());
            }
            return 0;
        }
    }
}
