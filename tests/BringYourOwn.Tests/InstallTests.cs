/*
 * Checks that the embedded profile resource parses as a WLAN profile whose profile name and SSID
 * name both equal the expected name, and that the confirmation text formatted with that name asks
 * to install it.
 */
using System.Xml.Linq;
using BringYourOwn.Properties;
using Xunit;

namespace BringYourOwn.Tests
{
	public class InstallTests
	{
		[Fact]
		public void ProfileIsTheJalsavanByodWlanProfile()
		{
			XNamespace xWlan = "http://www.microsoft.com/networking/WLAN/profile/v1";
			var xProfile = XDocument.Parse(Resources.JALSAVAN_BYOD).Root;

			Assert.Equal(xWlan + "WLANProfile", xProfile.Name);
			Assert.Equal("JALSAVAN-BYOD", xProfile.Element(xWlan + "name").Value);
			Assert.Equal("JALSAVAN-BYOD", xProfile.Element(xWlan + "SSIDConfig").Element(xWlan + "SSID").Element(xWlan + "name").Value);
			Assert.Contains("install JALSAVAN-BYOD profile", string.Format(Resources.Confirm, "JALSAVAN-BYOD"));
		}
	}
}
