// Stand-in for Windows' netsh, for running BringYourOwn off Windows. It does only what BringYourOwn
// asks of netsh: "wlan add profile filename=<path>" stores the profile as profiles/<name>.xml
// beside netsh.exe.
using System;
using System.IO;
using System.Xml.Linq;

namespace NetSh
{
	internal class Program
	{
		private static readonly XNamespace WlanProfile = "http://www.microsoft.com/networking/WLAN/profile/v1";

		private static int Main(string[] args)
		{
			if (args.Length != 4 || args[0] != "wlan" || args[1] != "add" || args[2] != "profile" || !args[3].StartsWith("filename="))
			{
				Console.Error.WriteLine("Usage: netsh wlan add profile filename=<path>");
				return 1;
			}

			var xPath = args[3].Substring("filename=".Length);

			try
			{
				var xText = File.ReadAllText(xPath);
				var xProfile = XDocument.Parse(xText).Root;
				var xName = xProfile.Element(WlanProfile + "name");

				if (xProfile.Name != WlanProfile + "WLANProfile" || xName == null || xName.Value.Length == 0)
				{
					Console.Error.WriteLine("{0} is not a WLAN profile.", xPath);
					return 1;
				}

				var xFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "profiles");

				Directory.CreateDirectory(xFolder);
				File.WriteAllText(Path.Combine(xFolder, xName.Value + ".xml"), xText);
				Console.WriteLine("Profile {0} is added.", xName.Value);
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("{0} can't be read: {1}", xPath, ex.Message);
				return 1;
			}
		}
	}
}
