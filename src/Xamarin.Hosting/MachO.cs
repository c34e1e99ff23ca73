/*
 * Reads only the headers of a Mach-O file to list the CPU type and subtype of each slice.
 * BinaryReader reads little-endian, so a thin file's magic matches MH_MAGIC directly and yields
 * one entry. The big-endian fat header matches only FAT_MAGIC byte-swapped, and its fields are
 * swapped the same way. Architecture maps the type and subtype pair to an enum, with high-byte
 * flags marking the 64-bit ABIs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Hosting {
	// Reads the architectures of a Mach-O file, thin or fat (universal).
	public static class MachO {
		const uint FAT_MAGIC = 0xCAFEBABE;
		const uint MH_MAGIC = 0xFEEDFACE;
		const uint MH_MAGIC_64 = 0xFEEDFACF;
		const int CPU_ARCH_ABI64 = 0x01000000;
		const int CPU_TYPE_X86 = 7;
		const int CPU_TYPE_ARM = 12;

		public enum Architectures {
			None,
			i386,
			x86_64,
			ARMv7,
			ARMv7s,
			ARMv7k,
			ARM64,
			ARM64e,
			ARM64_32,
		}

		public class MachOFile {
			public MachOFile (int cputype, int cpusubtype)
			{
				CpuType = cputype;
				CpuSubtype = cpusubtype;
			}

			public int CpuType { get; }
			public int CpuSubtype { get; }

			public Architectures Architecture {
				get {
					switch (CpuType) {
					case CPU_TYPE_X86:
						return Architectures.i386;
					// The ABI64 flag is ORed onto the base type, for example 7 | 0x01000000 =
					// 0x01000007 for x86_64.
					case CPU_TYPE_X86 | CPU_ARCH_ABI64:
						return Architectures.x86_64;
					case CPU_TYPE_ARM:
						return CpuSubtype == 11 ? Architectures.ARMv7s : CpuSubtype == 12 ? Architectures.ARMv7k : Architectures.ARMv7;
					case CPU_TYPE_ARM | CPU_ARCH_ABI64:
						// Only the low byte of the subtype is compared, so a subtype of 0x80000002
						// still gives ARM64e.
						return (CpuSubtype & 0xff) == 2 ? Architectures.ARM64e : Architectures.ARM64;
					case CPU_TYPE_ARM | 0x02000000:
						return Architectures.ARM64_32;
					default:
						return Architectures.None;
					}
				}
			}
		}

		public static IEnumerable<MachOFile> Read (string path)
		{
			using (var reader = new BinaryReader (File.OpenRead (path))) {
				var magic = reader.ReadUInt32 ();
				if (magic == MH_MAGIC || magic == MH_MAGIC_64)
					return new [] { new MachOFile (reader.ReadInt32 (), reader.ReadInt32 ()) };
				// Any other magic is rejected, including a fat magic in little-endian order or a
				// byte-swapped thin one.
				if (magic != SwapBytes (FAT_MAGIC))
					throw new FormatException ($"The file '{path}' is not a Mach-O file.");
				var count = SwapBytes (reader.ReadUInt32 ());
				var rv = new List<MachOFile> ();
				for (int i = 0; i < count; i++) {
					rv.Add (new MachOFile ((int) SwapBytes (reader.ReadUInt32 ()), (int) SwapBytes (reader.ReadUInt32 ())));
					// Each fat_arch entry is 20 bytes: the two fields read above plus the 12
					// skipped here.
					reader.ReadBytes (12); // offset, size, align
				}
				return rv;
			}
		}

		static uint SwapBytes (uint value)
		{
			// Reverses the byte order, for example 0xBEBAFECA becomes 0xCAFEBABE.
			return (value >> 24) | ((value >> 8) & 0xff00) | ((value << 8) & 0xff0000) | (value << 24);
		}
	}
}
