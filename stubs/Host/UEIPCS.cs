// Stand-in for the host's usage-report client (UEIPCS): nothing is collected or sent.
namespace UEIPCS
{
	public static class UEIPAdapter
	{
		public static void Trace(string action, string category)
		{
		}
	}
}
