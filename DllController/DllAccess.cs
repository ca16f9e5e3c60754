using System;
using System.Runtime.InteropServices;

namespace DllController
{
	/// <summary>
	/// Calls into the device's NN3 library, which asks the connected products for their versions.
	/// </summary>
	public class DllAccess
	{
		private const string NN3_DLL = "NN3Dll.dll";

		/// <summary>
		/// One connected product, laid out as MainForm's PRODUCT: 8 + 33 + 33 + 33 + 1 + 4 = 112 bytes.
		/// IsMyProduct is 0 direct, 1 relay, 2 own.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PRODUCT
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public byte[] UniqueID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
			public byte[] ProductName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
			public byte[] Nickname;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
			public byte[] PresentVersion;
			public byte IsMyProduct;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] IpAddress;
		}

		[DllImport(NN3_DLL)]
		public static extern void InitializeNN3Dll();

		[DllImport(NN3_DLL)]
		public static extern void EndNN3Dlls();

		[DllImport(NN3_DLL)]
		public static extern void RequestProductInfo();

		[DllImport(NN3_DLL)]
		public static extern int GetNumOfProduct();

		[DllImport(NN3_DLL)]
		public static extern void GetProduct(int index, ref PRODUCT product);

		[DllImport(NN3_DLL)]
		public static extern void SleepSystem();
	}
}
