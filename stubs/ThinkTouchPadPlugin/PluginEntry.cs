// Stand-in for ThinkTouchPadPlugin.dll, the touchpad plug-in of the machine's management service,
// which drives the device and can't be had here. It plays the touchpad: it answers the requests
// that SetThinkTouchPad builds, and keeps its settings in a file beside this DLL.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

public class PluginEntry
{
    static readonly string settingsPath = Path.ChangeExtension(typeof(PluginEntry).Assembly.Location, ".settings.xml");

    public object HandleAppRequest(string request, Func<string, bool> callback, object context)
    {
        XElement contract = XElement.Parse(request);
        XElement command = contract.Element("Command");
        string name = (string)command?.Attribute("name");
        XElement settings = File.Exists(settingsPath) ? XElement.Load(settingsPath)
            : new XElement("SettingList", new XElement("Setting", new XAttribute("key", "TouchPadEnabled"), "True"));

        switch (name)
        {
            case "Get-Capability":
                return Response(contract, name, new XElement("CapabilityList",
                    settings.Elements().Select(s => new XElement("Capability", new XAttribute(s.Attribute("key")), "True"))));
            case "Get-TouchPadSettings":
                return Response(contract, name, settings);
            case "Set-TouchPadSettings":
                var changes = XElement.Parse("<Parameter>" + (string)command.Element("Parameter") + "</Parameter>").Descendants("Setting").ToList();
                if (changes.Count == 0)
                    return Response(contract, name, new XElement("Error", "No Setting to apply"));
                foreach (XElement change in changes)
                {
                    XElement setting = settings.Elements().FirstOrDefault(s => (string)s.Attribute("key") == (string)change.Attribute("key"));
                    if (setting == null)
                        return Response(contract, name, new XElement("Error", "Unknown setting " + (string)change.Attribute("key")));
                    setting.Value = change.Value;
                }
                settings.Save(settingsPath);
                return Response(contract, name, settings);
            default:
                return Response(contract, name, new XElement("Error", "Unknown command " + name));
        }
    }

    // Answers in the shape of the request: the payload goes as CDATA where the request had its Parameter.
    static string Response(XElement contract, string command, XElement payload)
    {
        XElement response = new XElement("PointingDeviceResponse", payload);
        return new XElement("ContractResponse", contract.Attribute("name"),
            new XElement("Command", new XAttribute("name", command ?? ""),
                new XElement("Response", new XCData(response.ToString(SaveOptions.DisableFormatting))))).ToString(SaveOptions.DisableFormatting);
    }
}
