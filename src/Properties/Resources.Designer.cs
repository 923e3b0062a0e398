namespace DorroTro.Properties
{
	/// <summary>
	/// The interop libraries that Program writes beside itself, from Resources.resx.
	/// </summary>
	internal class Resources
	{
		private static System.Resources.ResourceManager resourceMan = new System.Resources.ResourceManager("DorroTro.Properties.Resources", typeof(Resources).Assembly);

		internal static byte[] AxInterop_ShockwaveFlashObjects
		{
			get { return (byte[])resourceMan.GetObject("AxInterop_ShockwaveFlashObjects"); }
		}

		internal static byte[] Interop_ShockwaveFlashObjects
		{
			get { return (byte[])resourceMan.GetObject("Interop_ShockwaveFlashObjects"); }
		}
	}
}
