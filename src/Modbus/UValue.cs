#region Using directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace Modbus
{
	/// <summary>
	/// All fields overlap within four bytes, so writing one reinterprets the others. On
	/// little-endian, _ival 0x00020001 gives _w0 1 and _w1 2.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	internal struct UValue
	{
		/// <summary>
		/// Word0
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(0)]
		public UInt16 _w0;
		/// <summary>
		/// Word1
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(2)]
		public UInt16 _w1;
		/// <summary>
		/// Integer value
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(0)]
		public int _ival;
		/// <summary>
		/// Float value
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(0)]
		public float _fval;
	}
}
