/*
 * Command-line tool that switches a touchpad on or off, or reports its capability or settings, by
 * sending XML contract requests to a plugin assembly loaded at run time. Main picks an action from
 * the first argument. Each action builds a request string and hands it to PluginInvoke, which uses
 * reflection to call the plugin's entry method. The two query paths then write the plugin's answer
 * into a named memory-mapped file, signal a named event that another process must already have
 * created, and pause before exiting. Any failure sets the process exit code to 1.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SetThinkTouchPad
{
    class Program
    {
        /// <summary>
        /// Looked up by reflection and called with three arguments: the request XML, a callback,
        /// and null.
        /// </summary>
        static public readonly string pluginMethodName_ = "HandleAppRequest";
        /// <summary>
        /// Begins with a backslash because it is appended to the common application data folder by
        /// plain concatenation.
        /// </summary>
        static public readonly string thinkTouchPadPluginPath_ = "\\Lenovo\\ImController\\Plugins\\ThinkTouchPadPlugin\\x64\\ThinkTouchPadPlugin.dll";
        public static string GetCapability()
        {
            // The parameter is an empty CDATA section because Get-Capability needs no input.
            string request = "<ContractRequest name='SystemManagement.PointingDevice'>" +
                                    "<Command name='Get-Capability' requestType=''>" +
                                        "<Parameter><![CDATA[]]></Parameter>" +
                                    " </Command>" +
                              "</ContractRequest>";

            return PluginInvoke(request);
        }

        public static string GetTouchPadSettings()
        {
            string request = "<ContractRequest name='SystemManagement.PointingDevice'>" +
                                    "<Command name='Get-TouchPadSettings' requestType=''>" +
                                        "<Parameter><![CDATA[]]></Parameter>" +
                                    " </Command>" +
                              "</ContractRequest>";

            return PluginInvoke(request);
        }

        /// <summary>
        /// 0 disables and 1 enables. Any other value leaves value empty, so the request is sent
        /// with an empty CDATA parameter.
        /// </summary>
        public static string SetTouchPadSettings(int type)
        {
            string value = "";

            if (type == 0)
            {
                value = "<PointingDeviceRequest>" +
                            "<SettingList>" +
                                "<Setting key='TouchPadEnabled'>False</Setting>" +
                            "</SettingList>" +
                        "</PointingDeviceRequest>";
            }
            else if (type == 1)
            {
                value = "<PointingDeviceRequest>" +
                            "<SettingList>" +
                                "<Setting key='TouchPadEnabled'>True</Setting>" +
                            "</SettingList>" +
                        "</PointingDeviceRequest>";
            }

            // The setting XML is wrapped in CDATA, so it travels as text inside the Parameter
            // element rather than as part of the contract markup.
            string request = "<ContractRequest name='SystemManagement.PointingDevice'>" +
                                    "<Command name='Set-TouchPadSettings' requestType=''>" +
                                        "<Parameter><![CDATA[" + value + "]]></Parameter>" +
                                    " </Command>" +
                              "</ContractRequest>";

            return PluginInvoke(request);
        }

        public static string PluginInvoke(string strXml)
        {
            // Dynamically Load assembly from ThinkTouchPadPlugin
            string thinkTouchPadPluginPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + thinkTouchPadPluginPath_;

            // Returned unchanged when no type named PluginEntry exposes the method.
            string result = "no found";

            try
            {
                Assembly assembly = Assembly.LoadFrom(thinkTouchPadPluginPath);

                // The loop does not stop at the first match; if several types are named
                // PluginEntry, the last one that has the method supplies the result.
                foreach (Type t in assembly.GetTypes())
                {
                    if (t.Name == "PluginEntry") 
                    {
                        object pluginMgr = Activator.CreateInstance(t);

                        MethodInfo methodInfo = t.GetMethod(pluginMethodName_);

                        if (methodInfo != null)
                        {
                            // The callback ignores its response. The value used is what Invoke
                            // returns.
                            Func<string, bool> callback = response => {return true;};

                            object[] param = { strXml, callback, null };

                            // A null return from the plugin makes ToString throw, which the catch
                            // below turns into the message text.
                            result = methodInfo.Invoke(pluginMgr, param).ToString();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures become the returned string, so callers cannot tell an error text from a
                // plugin response; the exit code tells the calling process.
                result = ex.Message;
                Environment.ExitCode = 1;
            }


            return result;
        }

        public static string GetSupportStatus()
        {
            string response = GetCapability();

            try
            {
                // CreateNew throws if a mapping with this name already exists. BinaryWriter writes
                // a length-prefixed string, so a reader must decode that prefix first. A response
                // too long for the 10000-byte capacity would also throw.
                MemoryMappedFile mmf = MemoryMappedFile.CreateNew("TouchpadSupportState", 10000);

                using (MemoryMappedViewStream stream = mmf.CreateViewStream())
                {
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write(response);
                }

                // The data is written before the event is set, so the waiting process finds it
                // ready when woken. OpenExisting throws if that process has not created the event.
                EventWaitHandle evt = EventWaitHandle.OpenExisting("SupportStateEvent");
                evt.Set();

                // The named mapping lasts only while a handle to it is open, so this pause gives
                // the reader time to open it before this process exits.
                System.Threading.Thread.Sleep(500);
            }
            catch (System.Exception ex)
            {
                response = ex.Message;
                Environment.ExitCode = 1;
            }

            return response;
        }

        public static string GetTouchPadStatus()
        {
            string response = GetTouchPadSettings();

            try
            {
                // Uses the same handshake as GetSupportStatus, but with its own mapping and event
                // names, so the two queries do not collide.
                MemoryMappedFile mmf = MemoryMappedFile.CreateNew("TouchpadState", 10000);

                using (MemoryMappedViewStream stream = mmf.CreateViewStream())
                {
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write(response);
                }

                EventWaitHandle evt = EventWaitHandle.OpenExisting("GetStateEvent");
                evt.Set();

                System.Threading.Thread.Sleep(500);
            }
            catch (System.Exception ex)
            {
                response = ex.Message;
                Environment.ExitCode = 1;
            }

            return response;

        }      

        /// <summary>
        /// Arguments are compared case-insensitively. Missing or unrecognised arguments do nothing
        /// and leave exit code 0. Return values are discarded, so results reach other processes
        /// only through the exit code and shared memory.
        /// </summary>
        static void Main(string[] args )
        {
            if (args.Length > 0)
            {
                if (string.Compare(args[0], "False", true) == 0)
                {
                    SetTouchPadSettings(0);
                }
                else if (string.Compare(args[0], "True", true) == 0)
                {
                    SetTouchPadSettings(1);
                }
                else if (string.Compare(args[0], "Support", true) == 0)
                {
                    GetSupportStatus();
                }
                else if (string.Compare(args[0], "State", true) == 0)
                {
                    GetTouchPadStatus();
                }
            }

        }
    }
}
