/*
 * Declares the managed entry points into the native saapi.dll library, plus one kernel32 import,
 * and every method is an extern binding with no managed body. Native objects never cross into .NET
 * as objects: each is an nint handle that one call returns and others take back, as when the list
 * from SaDeviceGetSubVolumes feeds SaVolumeListAt. Strings, string lists and byte arrays cross
 * through the custom marshalers imported here. Flags cross as one byte where MarshalAs I1 is given
 * and as a four-byte BOOL where it is not. Raw buffers cross as byte pointers that the caller must
 * keep fixed for the length of the call. The runtime resolves saapi.dll and each export the first
 * time that method is called, not when the class loads.
 */
using VALMELOR.Foundation.Marshalers;
using VALMELOR.Media;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VALMELOR.Logical.Native
{
	/// <summary>
	/// The unsafe modifier on the class lets members such as SaEntryRead take byte* parameters, so
	/// the project must compile with unsafe code allowed. No import here sets CallingConvention, so
	/// each uses the platform default. No saapi import sets SetLastError, so
	/// Marshal.GetLastWin32Error tells nothing reliable after them. If saapi.dll cannot be found,
	/// the first call to any member throws DllNotFoundException. An export name that does not exist
	/// throws EntryPointNotFoundException on the first call to that one member.
	/// </summary>
	public unsafe static class SafeLogical
	{
		/// <summary>
		/// The locale goes through the StringToNativeUTF16 custom marshaler. The runtime runs its
		/// MarshalManagedToNative before the call and its CleanUpNativeData right after the call
		/// returns, so whatever that cleanup does to the pointer happens once this call ends. Every
		/// other parameter below that uses this marshaler follows the same timing.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaInitializeLocale")]
		public static extern void SaInitializeLocale([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))] string locale);

		/// <summary>
		/// The call returns void, so managed code gets no signal on whether the home path was
		/// accepted. Any failure would only show up in later calls.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaSetDataHome")]
		public static extern void SaSetDataHome([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))] string home);


		/// <summary>
		/// dontParseFileSystem has no MarshalAs, so it goes out as a four-byte BOOL rather than the
		/// one-byte form most flags in this class use. A caller that leaves it out passes false.
		/// Adding MarshalAs I1 here would change the width the native side receives.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceCreateByDeviceInfo")]
		public static extern nint SaDeviceCreateByDeviceInfo(nint di, bool dontParseFileSystem = false);

		/// <summary>
		/// The enum is marshaled by its underlying integer type, so its member values must match
		/// the native numbering exactly.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaAbsDeviceGetClass")]
		public static extern DEVICE_CLASS_TYPE SaAbsDeviceGetClass(nint handle);

		/// <summary>
		/// images and length travel separately. The StringListToNativeUTF16Array marshaler hands
		/// over only a pointer, so keep length equal to images.Count: a set of three image files
		/// passes 3. partitionType is a bare int here, while the DeviceInfo2 setters use
		/// CPPartitionType, so cast with (int). dontParseFileSystem is a four-byte BOOL that
		/// defaults to false.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceCreateByImageFiles")]
		public static extern nint SaDeviceCreateByImageFiles([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringListToNativeUTF16Array))] List<string> images, int length, int partitionType, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))] string name, bool dontParseFileSystem = false);

		/// <summary>
		/// This call has the same shape as SaDeviceCreateByImageFiles, but it takes handles through
		/// IntPtrListToNativeArray instead of paths, so length should equal files.Count. Unlike its
		/// sibling, dontParseFs has no default, so every caller must pass it. It also goes out as a
		/// four-byte BOOL.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceCreateByFileObjects")]
		public static extern nint SaDeviceCreateByFileObjects(
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(IntPtrListToNativeArray))] List<nint> files, int length, int partitionType, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))] string name, bool dontParseFs);

		/// <summary>
		/// The result is a FILE_CLASS_TYPE, but SaFileItemCreateByClassType takes a plain int.
		/// Moving a value from one to the other needs an explicit cast.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetClassType")]
		public static extern FILE_CLASS_TYPE SaFileItemGetClassType(nint handle);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetVolume")]
		public static extern nint SaFileItemGetVolume(nint handle);
		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetVolume")]
		public static extern void SaFileItemSetVolume(nint file,nint volume);
		/// <summary>
		/// classType is an int, so a FILE_CLASS_TYPE value must be cast with (int) first. C# does
		/// not check that the int matches a defined enum member.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemCreateByClassType")]
		public static extern nint SaFileItemCreateByClassType(int classType);
		/// <summary>
		/// The Get/Set pairs from here down to SaFileItemSetPornographyState share one pattern.
		/// Each getter returns its own enum type, and each setter takes a plain int, so writing
		/// back a value just read means passing (int)value. Casting between int and an enum never
		/// throws in C#, so an out-of-range number passes through silently in either direction.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetIntegrityState")]
		public static extern INTEGRITY_TYPE SaFileItemGetIntegrityState(nint handle);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetIntegrityState")]
		public static extern void SaFileItemSetIntegrityState(nint handle, int value);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetEncryptedState")]
		public static extern ENCRYPT_TYPE SaFileItemGetEncryptedState(nint handle);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetEncryptedState")]
		public static extern void SaFileItemSetEncryptedState(nint handle, int value);

		/// <summary>
		/// The damage getter is declared to return SIGNATURE_TYPE, and its setter still takes an
		/// int. Keep the enum type as declared when reading the value.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetDamageState")]
		public static extern SIGNATURE_TYPE SaFileItemGetDamageState(nint handle);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetDamageState")]
		public static extern void SaFileItemSetDamageState(nint handle, int value);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetMalwareState")]
		public static extern MALWARE_STATE SaFileItemGetMalwareState(nint handle);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetMalwareState")]
		public static extern void SaFileItemSetMalwareState(nint handle, int value);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetPornographyState")]
		public static extern PORNOGRAPHY_STATE SaFileItemGetPornographyState(nint handle);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetPornographyState")]
		public static extern void SaFileItemSetPornographyState(nint handle, int value);

		/// <summary>
		/// The string comes back through NativeUTF16ToString. Any release of the native buffer is
		/// up to that marshaler, not to this declaration. The same holds for every string-returning
		/// member below.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetPossibleExtName")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaFileItemGetPossibleExtName(nint handle);
		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetPossibleExtName")]
		public static extern void SaFileItemSetPossibleExtName(nint handle,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))] string possibleExtName);

		/// <summary>
		/// Only a getter is declared for this value. The setter above writes the possible extension
		/// name through a different export.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetExtName")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaFileItemGetExtName(nint handle);

		#region CreateDevice
		/// <summary>
		/// The MarshalAs I1 return reads one byte, so any non-zero byte becomes true. false is the
		/// only failure signal, because no last-error is captured.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceOpen")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaDeviceOpen(nint absDevice);

		[DllImport("saapi.dll", EntryPoint = "SaAbsDeviceGetDeviceInfo")]
		public static extern nint SaAbsDeviceGetDeviceInfo(nint device);

		[DllImport("saapi.dll", EntryPoint = "SaAbsDeviceGetMedia")]
		public static extern nint SaAbsDeviceGetMedia(nint device);


		/// <summary>
		/// The media and device-info Get/Set pairs pass handles straight through. Nothing in
		/// managed code tracks or releases the handle that a setter replaces.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaAbsDeviceSetMedia")]
		public static extern void SaAbsDeviceSetMedia(nint device, nint media);
		[DllImport("saapi.dll", EntryPoint = "SaAbsDeviceSetDeviceInfo")]
		public static extern void SaAbsDeviceSetDeviceInfo(nint device, nint info);
		/// <summary>
		/// progressWithCancel is a handle of the kind SaProgressWithCancelCreate returns. The same
		/// handle can be queried or flagged through SaProgressWithCancelIsCancelled and
		/// SaProgressWithCancelSetIsCancelled while this runs. The result is a one-byte bool.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaAbsDeviceMount")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaAbsDeviceMount(nint device, nint progressWithCancel);

		/// <summary>
		/// This returns a one-byte bool like SaAbsDeviceMount, but it takes no progress handle.
		/// Managed code therefore has no handle through which it could flag this call as cancelled.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaVolumeGroupMount")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaVolumeGroupMount(nint device);

		/// <summary>
		/// The returned directory handle has the nint shape that SaFileItemGetSubFiles takes as
		/// dir. SaVolumeSetRootDirectory below replaces it without releasing the old one from
		/// managed code.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaVolumeGetRootDirectory")]
		public static extern nint SaVolumeGetRootDirectory(nint volume);

		[DllImport("saapi.dll", EntryPoint = "SaVolumeSetRootDirectory")]
		public static extern void SaVolumeSetRootDirectory(nint vol, nint dir);
		/// <summary>
		/// This returns a ushort, so the value is limited to 0..65535, while
		/// SaDeviceInfo2GetBytesPerSector returns a uint. Widen to uint before comparing the two:
		/// 4096 fits in both types, but 65536 could only come back through the device-info getter.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaVolumeGetBytesPerSector")]
		public static extern ushort SaVolumeGetBytesPerSector(nint vol);

		/// <summary>
		/// Works on any file item handle, including volumes.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetPassword")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaFileItemGetPassword(nint item);
		/// <summary>
		/// The password goes out through StringToNativeUTF16. The call returns void, so nothing
		/// here reports whether the value fits the item.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetPassword")]
		public static extern void SaFileItemSetPassword(nint item,[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef =typeof(StringToNativeUTF16))]string password);

		/// <summary>
		/// File IDs are 64-bit unsigned, while SaEntryGetID and SaEntrySetID use int. A file ID
		/// such as 3000000000 is larger than int.MaxValue and cannot be carried through the
		/// entry-ID calls.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetFileID")]
		public static extern void SaFileItemSetFileID(nint item, ulong fileId);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetFileID")]
		public static extern ulong SaFileItemGetFileID(nint item);

		/// <summary>
		/// Parent IDs use the same ulong width as the file ID calls, so a child's parent ID can be
		/// compared directly with its parent's SaFileItemGetFileID result.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetParentFileID")]
		public static extern void SaFileItemSetParentFileID(nint item, ulong fileId);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetParentFileID")]
		public static extern ulong SaFileItemGetParentFileID(nint item);

		/// <summary>
		/// The result is a list handle. SaFileItemListCount gives its count, and SaFileItemListAt
		/// reads it by int index from 0 upward: a count of 5 gives indexes 0 through 4.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetSubFiles")]
		public static extern nint SaFileItemGetSubFiles(nint dir);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemListCount")]
		public static extern int SaFileItemListCount(nint list);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemListAt")]
		public static extern nint SaFileItemListAt(nint list, int index);
		/// <summary>
		/// The time getters return ulong while their setters take long, so a value read and written
		/// back needs a cast. An unchecked (long) cast keeps all 64 bits, so even a value above
		/// long.MaxValue reaches the native side bit for bit, although it shows as negative in C#.
		/// The unit and epoch are not stated by these declarations.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetCreateTime")]
		public static extern ulong SaFileItemGetCreateTime(nint item);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetCreateTime")]
		public static extern void SaFileItemSetCreateTime(nint item,long value);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetModifyTime")]
		public static extern ulong SaFileItemGetModifyTime(nint item);

		/// <summary>
		/// Unlike SaFileItemSetCreateTime, this setter and SaFileItemSetAccessTime are declared to
		/// return ulong. The declaration gives that value no stated meaning.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetModifyTime")]
		public static extern ulong SaFileItemSetModifyTime(nint file,long value);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetAccessTime")]
		public static extern ulong SaFileItemGetAccessTime(nint item);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetAccessTime")]
		public static extern ulong SaFileItemSetAccessTime(nint file,long value);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceGetSubVolumes")]
		public static extern nint SaDeviceGetSubVolumes(nint absDevice);

		/// <summary>
		/// Volume-group lists and logical-volume lists each have their own Count and At pair:
		/// SaVolumeGroupListCount/SaVolumeGroupListAt and
		/// SaLogicalVolumeListCount/SaLogicalVolumeListAt. Keep each list handle with the pair
		/// named for its kind.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaVolGroupGetSubLogicalVolumes")]
		public static extern nint SaVolGroupGetSubLogicalVolumes(nint vg);

		[DllImport("saapi.dll", EntryPoint = "SaLogicalVolumeGetSubVolumes")]
		public static extern nint SaLogicalVolumeGetSubVolumes(nint lv);

		[DllImport("saapi.dll", EntryPoint = "SaLogicalVolumeListCount")]
		public static extern int SaLogicalVolumeListCount(nint lvlst);

		[DllImport("saapi.dll", EntryPoint = "SaVolumeGroupListCount")]
		public static extern int SaVolumeGroupListCount(nint list);

		/// <summary>
		/// The name, UUID, size and timestamp getters from here to SaGetVolumeGroupName take an
		/// entry handle as a bare nint. Strings come back through NativeUTF16ToString, and sizes
		/// and the timestamp come back as ulong.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaGetLogicalVolumeName")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaGetLogicalVolumeName(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaGetVolumeGroupUUID")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaGetVolumeGroupUUID(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaGetLogicalVolumeUUID")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaGetLogicalVolumeUUID(nint entry);

		/// <summary>
		/// The timestamp is a raw ulong, and no unit or epoch is stated here.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaGetLogicalVolumeCreateTimeStamp")]
		public static extern ulong SaGetLogicalVolumeCreateTimeStamp(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaGetLogicalVolumeSize")]
		public static extern ulong SaGetLogicalVolumeSize(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaGetVolumeGroupSize")]
		public static extern ulong SaGetVolumeGroupSize(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaGetVolumeGroupName")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaGetVolumeGroupName(nint entry);
		/// <summary>
		/// pFsRoot is an nint of the kind SaFsRootCreate returns, and the result is another bare
		/// handle.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaCreateLVMVolumeGroup")]
		public static extern nint SaCreateLVMVolumeGroup(nint pFsRoot);

		[DllImport("saapi.dll", EntryPoint = "SaVolumeListCount")]
		public static extern int SaVolumeListCount(nint list);

		/// <summary>
		/// Takes the list from SaDeviceGetSubVolumes. The index range is 0 to SaVolumeListCount - 1.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaVolumeListAt")]
		public static extern nint SaVolumeListAt(nint list, int index);

		[DllImport("saapi.dll", EntryPoint = "SaVolumeGroupListAt")]
		public static extern nint SaVolumeGroupListAt(nint list, int index);

		[DllImport("saapi.dll", EntryPoint = "SaLogicalVolumeListAt")]
		public static extern nint SaLogicalVolumeListAt(nint lvlist, int index);
		[DllImport("saapi.dll", EntryPoint = "SaEntryDestroy")]
		public static extern nint SaEntryDestroy(nint entry);

		/// <summary>
		/// This takes no arguments, so any counter it reads lives inside the native library, not in
		/// an entry handle. SaEntrySetMaxID likewise takes only an int.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryNextID")]
		public static extern int SaEntryNextID();
		[DllImport("saapi.dll", EntryPoint = "SaEntryGetCheckState")]
		public static extern ENTRY_SELECT_STATE SaEntryGetCheckState(nint entry);

		/// <summary>
		/// The deleted and mounted-on-UI flags use one-byte bools in both directions, so they match
		/// a one-byte native value.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryIsDeleted")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaEntryIsDeleted(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaEntrySetDeleted")]
		public static extern void SaEntrySetDeleted(nint entry, [MarshalAs(UnmanagedType.I1)] bool deleted);

		[DllImport("saapi.dll", EntryPoint = "SaEntryIsMountedOnUI")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaEntryIsMountedOnUI(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaEntrySetIsMountedOnUI")]
		public static extern void SaEntrySetIsMountedOnUI(nint entry, [MarshalAs(UnmanagedType.I1)] bool val);

		[DllImport("saapi.dll", EntryPoint = "SaEntryInitializeAfterLoad")]
		public static extern void SaEntryInitializeAfterLoad(nint entry);

		/// <summary>
		/// The key goes out as a bare pointer with no length. The buffer must be at least as large
		/// as the native side reads, so pin an array with fixed or use stackalloc, and keep it
		/// valid until the call returns. SaEntryGetUnlockKey32 writes into the caller's buffer the
		/// same way.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntrySetUnlockKey32")]
		public static unsafe extern void SaEntrySetUnlockKey32(nint entry, byte* key);

		[DllImport("saapi.dll", EntryPoint = "SaEntryGetUnlockKey32")]
		public static unsafe extern void SaEntryGetUnlockKey32(nint entry, byte* outkey);
		/// <summary>
		/// val is passed by ref, so the runtime hands over the address of the caller's ulong. C#
		/// requires the variable to be assigned before the call. The one-byte bool result should be
		/// checked before val is used. The int key selects a property, and no values are defined
		/// here.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryGetUInt64Prop")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaEntryGetUInt64Prop(nint entry, int key, ref ulong val);

		/// <summary>
		/// The set form takes val by value and returns a one-byte bool. Use the same int key as the
		/// matching SaEntryGetUInt64Prop call.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntrySetUInt64Prop")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaEntrySetUInt64Prop(nint entry, int key, ulong val);
		/// <summary>
		/// The EntryPoint strings, including OverWriten, SignRecorver, Compoun, IsSplited,
		/// IsIngoreFs and SavaJosn, must match the native export names byte for byte. Changing
		/// their spelling would make the first call throw EntryPointNotFoundException.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetOverWriten")]
		public static extern void SaFileItemSetOverWriten(nint item, [MarshalAs(UnmanagedType.I1)] bool overwriten);
		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsOverWriten")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsOverWriten(nint item);

		/// <summary>
		/// The flag pairs from here to SaFileItemSetEFS all use MarshalAs I1 in both directions, so
		/// each maps to a single native byte. Dropping the attribute would make the runtime send or
		/// read a four-byte BOOL instead.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsSparse")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsSparse(nint fi);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetSparse")]
		public static extern void SaFileItemSetSparse(nint fi, [MarshalAs(UnmanagedType.I1)] bool isSparse);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsCompressed")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsCompressed(nint fi);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetCompressed")]
		public static extern void SaFileItemSetCompressed(nint fi, [MarshalAs(UnmanagedType.I1)] bool isCompressed);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsPrintSpoolDir")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsPrintSpoolDir(nint fi);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetPrintSpoolDir")]
		public static extern void SaFileItemSetPrintSpoolDir(nint fi, [MarshalAs(UnmanagedType.I1)] bool isPrintSpoolDir);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsLostDir")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsLostDir(nint fi);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetLostDir")]
		public static extern void SaFileItemSetLostDir(nint fi, [MarshalAs(UnmanagedType.I1)] bool isLostDir);


		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsFolderRecoverDir")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsFolderRecoverDir(nint fi);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetFolderRecoverDir")]
		public static extern void SaFileItemSetFolderRecoverDir(nint fi, [MarshalAs(UnmanagedType.I1)] bool isFolderRecoverDir);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsSignRecorverDir")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsSignRecorverDir(nint fi);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetSignRecorverDir")]
		public static extern void SaFileItemSetSignRecorverDir(nint fi, [MarshalAs(UnmanagedType.I1)] bool isSignRecorverDir);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsCompoundDocDir")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsCompoundDocDir(nint fi);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetCompoundDocDir")]
		public static extern void SaFileItemSetCompoundDocDir(nint fi, [MarshalAs(UnmanagedType.I1)] bool isCompoundDocDir);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsSysMetafile")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsSysMetafile(nint item);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetSysMetafile")]
		public static extern void SaFileItemSetSysMetafile(nint item, [MarshalAs(UnmanagedType.I1)] bool isSysMetafile);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsCustomMetafile")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsCustomMetafile(nint fi);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetCustomMetafile")]
		public static extern void SaFileItemSetCustomMetafile(nint fi, [MarshalAs(UnmanagedType.I1)] bool isCustomMetafile);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemIsEFS")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileItemIsEFS(nint fi);


		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetEFS")]
		public static extern void SaFileItemSetEFS(nint fi, [MarshalAs(UnmanagedType.I1)] bool isEFS);

		/// <summary>
		/// filePath goes out through StringToNativeUTF16, and the call returns void. Whether the
		/// export succeeded has to be checked by other means, such as looking for the file
		/// afterwards.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileItemExportTempFile")]
		public static extern void SaFileItemExportTempFile(nint fi,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))]
			string filePath);
		[DllImport("saapi.dll", EntryPoint = "SaFileItemGetDescription")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaFileItemGetDescription(nint handle);

		[DllImport("saapi.dll", EntryPoint = "SaFileItemSetDescription")]
		public static extern void SaFileItemSetDescription(nint handle, 
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))] string description);

		/// <summary>
		/// This returns a one-byte bool, while SaEntryUnallocatedClusters further down returns an
		/// int. The two are separate exports with different result types.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFileIsUnallocatedClusters")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaFileIsUnallocatedClusters(nint fi);
		#endregion

		#region Entry 
		/// <summary>
		/// Unlike the file-item state setters, this takes the ENTRY_SELECT_STATE enum directly, so
		/// no cast is needed. It returns an int whose meaning is not stated here.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntrySetCheckState")]
		public static extern int SaEntrySetCheckState(nint entry, ENTRY_SELECT_STATE state);

		[DllImport("saapi.dll", EntryPoint = "SaEntryGetType")]
		public static extern ENTRYTYPE SaEntryGetType(nint entry);

		/// <summary>
		/// Entry IDs are int, while file IDs are ulong. SaEntrySetID overwrites the ID without
		/// consulting SaEntryNextID.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryGetID")]
		public static extern int SaEntryGetID(nint entry);
		[DllImport("saapi.dll", EntryPoint = "SaEntrySetID")]
		public static extern void SaEntrySetID(nint entry, int id);

		/// <summary>
		/// Attribute2 is a raw uint, and its bit meanings are not defined in this class.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryGetAttribute2")]
		public static extern uint SaEntryGetAttribute2(nint entry);
		[DllImport("saapi.dll", EntryPoint = "SaEntrySetAttribute2")]
		public static extern void SaEntrySetAttribute2(nint entry, uint attr);
		/// <summary>
		/// Only a pointer crosses, so buf must hold at least readLength bytes. For example, a fixed
		/// byte[4096] is passed with readLength 4096. i64Begin and readLength are both ulong, so
		/// convert array lengths from int.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryRead")]
		public static unsafe extern ulong SaEntryRead(nint entry, ulong i64Begin, byte* buf, ulong readLength);

		[DllImport("saapi.dll", EntryPoint = "SaEntryGetName")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaEntryGetName(nint entry);
		[DllImport("saapi.dll", EntryPoint = "SaEntrySetName")]
		public static extern void SaEntrySetName(nint entry, 
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))] string name);

		/// <summary>
		/// Only the item length has a setter, SaEntrySetItemLength. The physical length is
		/// read-only from managed code.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryGetItemPhysicalLength")]
		public static extern ulong SaEntryGetItemPhysicalLength(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaEntryGetItemLength")]
		public static extern ulong SaEntryGetItemLength(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaEntrySetItemLength")]
		public static extern void SaEntrySetItemLength(nint item,ulong length);

		/// <summary>
		/// isRecursive has no MarshalAs, so it goes out as a four-byte BOOL, and false is passed
		/// when it is omitted. The result is a list handle for SaEntryListCount and SaEntryListAt.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryGetChildList")]
		public static extern nint SaEntryGetChildList(nint entry, bool isRecursive = false);

		/// <summary>
		/// A list built here is filled one handle per SaEntryListAdd call and read with
		/// SaEntryListCount and SaEntryListAt. Pass it to SaEntryListDestroy once it is no longer
		/// needed.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryListCreate")]
		public static extern nint SaEntryListCreate();

		[DllImport("saapi.dll", EntryPoint = "SaEntryListAdd")]
		public static extern int SaEntryListAdd(nint list, nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaEntryListCount")]
		public static extern int SaEntryListCount(nint list);

		[DllImport("saapi.dll", EntryPoint = "SaEntryListAt")]
		public static extern nint SaEntryListAt(nint list, int index);

		[DllImport("saapi.dll", EntryPoint = "SaEntryListDestroy")]
		public static extern void SaEntryListDestroy(nint list);
		#endregion

		#region ProgressWithCancel

		/// <summary>
		/// The handle from this call is passed as the progress argument to SaAbsDeviceMount,
		/// SaDiskEntryCalculateHash and SaGetDecompressRoot. Hand it to SaProgressWithCancelDestroy
		/// only after every call it was given to has returned.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaProgressWithCancelCreate")]
		public static extern nint SaProgressWithCancelCreate();

		[DllImport("saapi.dll", EntryPoint = "SaProgressWithCancelDestroy")]
		public static extern void SaProgressWithCancelDestroy(nint prog);
		[DllImport("saapi.dll", EntryPoint = "SaProgressWithCancelIsCancelled")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaProgressWithCancelIsCancelled(nint prog);

		/// <summary>
		/// The flag goes out as a one-byte bool. This call and SaProgressWithCancelIsCancelled work
		/// on the same handle that a running call was given.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaProgressWithCancelSetIsCancelled")]
		public static extern void SaProgressWithCancelSetIsCancelled(nint prog,[MarshalAs(UnmanagedType.I1)] bool isCancelled);
		[DllImport("saapi.dll", EntryPoint = "SaProgressGetPos64")]
		public static extern long SaProgressGetPos64(nint prog);

		/// <summary>
		/// start and end are signed 64-bit values, like the long returned by SaProgressGetPos64, so
		/// positions above long.MaxValue cannot be expressed.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaProgressSetRange64")]
		public static extern void SaProgressSetRange64(nint prog, long start, long end);

		[DllImport("saapi.dll", EntryPoint = "SaNameValueRecordGetTypeGuid")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaNameValueRecordGetTypeGuid(nint entry);

		/// <summary>
		/// name is marked [In] and goes out through StringToNativeUTF16, so it travels only from
		/// managed to native. The typed getters below use the same name argument.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaNameValueRecordGetUTF16")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaNameValueRecordGetUTF16(nint entry, 
			[In]
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef =typeof(StringToNativeUTF16))]
			string name);

		/// <summary>
		/// Each typed getter returns a fixed width: GetShort 16-bit signed, GetInt 32-bit signed,
		/// GetInt64 64-bit signed, GetUInt 32-bit unsigned. Pick the one that matches the stored
		/// value's width.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaNameValueRecordGetShort")]
		public static extern short SaNameValueRecordGetShort(nint entry,
			[In]
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))]
			string name);

		[DllImport("saapi.dll", EntryPoint = "SaNameValueRecordGetInt")]
		public static extern int SaNameValueRecordGetInt(nint entry,
			[In]
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))]
			string name);

		[DllImport("saapi.dll", EntryPoint = "SaNameValueRecordGetInt64")]
		public static extern long SaNameValueRecordGetInt64(nint entry,
			[In]
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))]
			string name);

		[DllImport("saapi.dll", EntryPoint = "SaNameValueRecordGetUInt")]
		public static extern uint SaNameValueRecordGetUInt(nint entry,
			[In]
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))]
			string name);

		[DllImport("saapi.dll", EntryPoint = "SaRecordIsFolder")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaRecordIsFolder(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaRecordSetFolder")]
		public static extern void SaRecordSetFolder(nint entry, [MarshalAs(UnmanagedType.I1)] bool isFolder);
		/// <summary>
		/// Source positions and sizes are ulong. SaRecordSetPosInSrc and SaRecordSetSizeInSrc write
		/// them back with the same width.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaRecordGetPosInSrc")]
		public static extern ulong SaRecordGetPosInSrc(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaRecordSetPosInSrc")]
		public static extern void SaRecordSetPosInSrc(nint entry, ulong pos);
		[DllImport("saapi.dll", EntryPoint = "SaRecordGetSizeInSrc")]
		public static extern ulong SaRecordGetSizeInSrc(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaRecordSetSizeInSrc")]
		public static extern void SaRecordSetSizeInSrc(nint entry, ulong sizeInSrc);

		/// <summary>
		/// This returns a one-byte bool on a record handle. The parameter is named obj here, unlike
		/// its entry-named neighbours.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaRecordHasLeaf")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaRecordHasLeaf(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaRecordGetClassTypeCode")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaRecordGetClassTypeCode(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaRecordSetClassTypeCode")]
		public static extern void SaRecordSetClassTypeCode(nint obj, 
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))]
			string classTypeCode);

		/// <summary>
		/// The new device record is a bare handle. SaDeviceRecordSetDevice attaches a device handle
		/// to it, and SaDeviceRecordGetDevice reads one back.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceRecordCreate")]
		public static extern nint SaDeviceRecordCreate();

		[DllImport("saapi.dll", EntryPoint = "SaDeviceRecordGetDevice")]
		public static extern nint SaDeviceRecordGetDevice(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceRecordSetDevice")]
		public static extern void SaDeviceRecordSetDevice(nint obj, nint dev);
		[DllImport("saapi.dll", EntryPoint = "SaRecordGetSrcFile")]
		public static extern nint SaRecordGetSrcFile(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaRecordSetSrcFile")]
		public static extern void SaRecordSetSrcFile(nint entry, nint src);

		/// <summary>
		/// Children of a record are read by int index through SaRecordGetChildListAt, bounded by
		/// this count.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaRecordGetChildListCount")]
		public static extern int SaRecordGetChildListCount(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaRecordGetChildListAt")]
		public static extern nint SaRecordGetChildListAt(nint entry, int index);


		/// <summary>
		/// The returned location handle is what SaEntryLocationGetBytes,
		/// SaEntryLocationGetBeginSector and SaEntryLocationGetEndSector take as loc.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDiskEntryGetEntryLocation")]
		public static extern nint SaDiskEntryGetEntryLocation(nint diskEntry);

		[DllImport("saapi.dll", EntryPoint = "SaDiskEntryGetSrcFile")]
		public static extern nint SaDiskEntryGetSrcFile(nint diskEntry);

		[DllImport("saapi.dll", EntryPoint = "SaDiskEntrySetSrcFile")]
		public static extern nint SaDiskEntrySetSrcFile(nint diskEntry, nint srcFile);

		/// <summary>
		/// HashType is passed by value and the call returns void. Call it before SaDiskEntryGetMD5,
		/// SaDiskEntryGetSHA1 or SaDiskEntryGetSHA256, with a progress handle from
		/// SaProgressWithCancelCreate.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDiskEntryCalculateHash")]
		public static extern void SaDiskEntryCalculateHash(nint entry, HashType type,nint progress);
		/// <summary>
		/// The hash getters return a raw nint, not a marshaled string or array. Managed code must
		/// read the data itself and know its length and layout.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDiskEntryGetMD5")]
		public static extern nint SaDiskEntryGetMD5(nint diskEntry);

		[DllImport("saapi.dll", EntryPoint = "SaDiskEntryGetSHA1")]
		public static extern nint SaDiskEntryGetSHA1(nint diskEntry);

		[DllImport("saapi.dll", EntryPoint = "SaDiskEntryGetSHA256")]
		public static extern nint SaDiskEntryGetSHA256(nint diskEntry);

		/// <summary>
		/// size is passed by ref, so the native side can write a length into the caller's int. Copy
		/// that many bytes from the returned pointer, for example with Marshal.Copy(ptr, arr, 0,
		/// size). Those bytes can later go back through SaEntryLocationFromBytes with the same
		/// length.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryLocationGetBytes")]
		public static extern nint SaEntryLocationGetBytes(nint loc, ref int size);

		/// <summary>
		/// buf must stay pinned for the call, and length is the number of bytes it holds. A 24-byte
		/// array is passed with length 24.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryLocationFromBytes")]
		public static unsafe extern nint SaEntryLocationFromBytes(nint loc, byte* buf, int length);

		[DllImport("saapi.dll", EntryPoint = "SaEntryLocationGetBeginSector")]
		public static extern ulong SaEntryLocationGetBeginSector(nint loc);

		[DllImport("saapi.dll", EntryPoint = "SaEntryLocationGetEndSector")]
		public static extern ulong SaEntryLocationGetEndSector(nint loc);

		[DllImport("saapi.dll", EntryPoint = "SaByteArrayDestroy")]
		public static extern nint SaByteArrayDestroy(nint buf);
		[DllImport("saapi.dll", EntryPoint = "SaEntrySetMaxID")]
		public static extern nint SaEntrySetMaxID(int id);

		/// <summary>
		/// Both child calls return void, so adding a duplicate child or removing one that is not
		/// present gives no managed signal.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryAddChild")]
		public static extern void SaEntryAddChild(nint entry, nint child);

		[DllImport("saapi.dll", EntryPoint = "SaEntryRemoveChild")]
		public static extern void SaEntryRemoveChild(nint entry, nint child);
		#endregion


		#region AbsDevice
		/// <summary>
		/// type is a plain int, so an enum value such as a DEVICE_CLASS_TYPE must be cast with
		/// (int).
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaAbsDeviceCreateByClassType")]
		public static extern nint SaAbsDeviceCreateByClassType(int type);
		#endregion

		#region DeviceInfo2
		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2Create")]
		public static extern nint SaDeviceInfo2Create();

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetDevicePath")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaDeviceInfo2GetDevicePath(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetDevicePath")]
		public static extern void SaDeviceInfo2SetDevicePath(nint obj, 
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef =typeof(StringToNativeUTF16))]
			string path);

		/// <summary>
		/// Both image getters return a list handle that the U16StrList calls below read. Count it
		/// with U16StrListCount and read it with U16StrListAt from index 0.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetImagesCopy")]
		public static extern nint SaDeviceInfo2GetImagesCopy(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetImages")]
		public static extern nint SaDeviceInfo2GetImages(nint obj);
		[DllImport("saapi.dll", EntryPoint = "U16StrListDestroy")]
		public static extern void U16StrListDestroy(nint list);

		[DllImport("saapi.dll", EntryPoint = "U16StrListCount")]
		public static extern int U16StrListCount(nint list);

		/// <summary>
		/// Each item comes back as a new managed string through NativeUTF16ToString. With a count
		/// of 3, the indexes run 0, 1 and 2.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "U16StrListAt")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string U16StrListAt(nint list, int index);
		/// <summary>
		/// This adds one image path per call, so a set of three files takes three calls.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2AddImage")]
		public static extern void SaDeviceInfo2AddImage(nint obj, 
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]string image);
		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2IsSplited")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaDeviceInfo2IsSplited(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetIsSplited")]
		public static extern void SaDeviceInfo2SetIsSplited(nint obj, [MarshalAs(UnmanagedType.I1)] bool issplit);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetDeviceName")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaDeviceInfo2GetDeviceName(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetDeviceName")]
		public static extern void SaDeviceInfo2SetDeviceName(nint obj, 
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string name);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetManufacturer")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaDeviceInfo2GetManufacturer(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetManufacturer")]
		public static extern void SaDeviceInfo2SetManufacturer(nint obj, 
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringToNativeUTF16))]
			string manu);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetDesc")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaDeviceInfo2GetDesc(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetDesc")]
		public static extern void SaDeviceInfo2SetDesc(nint obj,
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string desc);

		/// <summary>
		/// Bytes per sector is a uint, while size, sector count, begin sector and end sector are
		/// ulong. Each setter writes one value, and these declarations do not derive one from
		/// another.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetBytesPerSector")]
		public static extern uint SaDeviceInfo2GetBytesPerSector(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetBytesPerSector")]
		public static extern void SaDeviceInfo2SetBytesPerSector(nint obj, uint bytesPerSector);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetDeviceSize")]
		public static extern ulong SaDeviceInfo2GetDeviceSize(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetDeviceSize")]
		public static extern void SaDeviceInfo2SetDeviceSize(nint obj, ulong size);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetSectorCount")]
		public static extern ulong SaDeviceInfo2GetSectorCount(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetSectorCount")]
		public static extern void SaDeviceInfo2SetSectorCount(nint obj, ulong sectorCount);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetBeginSector")]
		public static extern ulong SaDeviceInfo2GetBeginSector(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetBeginSector")]
		public static extern void SaDeviceInfo2SetBeginSector(nint obj, ulong begin);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetEndSector")]
		public static extern ulong SaDeviceInfo2GetEndSector(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetEndSector")]
		public static extern void SaDeviceInfo2SetEndSector(nint obj, ulong end);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetDeviceSerialNumber")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaDeviceInfo2GetDeviceSerialNumber(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetDeviceSerialNumber")]
		public static extern void SaDeviceInfo2SetDeviceSerialNumber(nint obj, 
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string serial);

		/// <summary>
		/// CPMediaType and CPPartitionType are passed by value as their underlying integer types.
		/// SaDeviceCreateByImageFiles takes the partition type as an int instead.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetMediaType")]
		public static extern CPMediaType SaDeviceInfo2GetMediaType(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetMediaType")]
		public static extern void SaDeviceInfo2SetMediaType(nint obj, CPMediaType type);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetPartitionType")]
		public static extern CPPartitionType SaDeviceInfo2GetPartitionType(nint obj);
		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetPartitionType")]
		public static extern void SaDeviceInfo2SetPartitionType(nint obj, CPPartitionType pt);

		/// <summary>
		/// The ignore-fs and local-fs flags use one-byte bools. The dontParseFileSystem flags on
		/// the device creators use the four-byte form.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2GetIsIngoreFs")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaDeviceInfo2GetIsIngoreFs(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetIsIngoreFs")]
		public static extern void SaDeviceInfo2SetIsIngoreFs(nint obj, [MarshalAs(UnmanagedType.I1)] bool isignore);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2IsFromLocalFs")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaDeviceInfo2IsFromLocalFs(nint obj);

		[DllImport("saapi.dll", EntryPoint = "SaDeviceInfo2SetIsFromLocalFs")]
		public static extern void SaDeviceInfo2SetIsFromLocalFs(nint obj, [MarshalAs(UnmanagedType.I1)] bool isFromLocalFs);
		#endregion

		#region DynamicDiskInfo
		/// <summary>
		/// type and stripSize are plain ints with no unit stated. The result is passed as
		/// dynamicInfo to SaCheckRaid5, SaCreateDiskGroup and SaTestLoadDynamicDisk, and is
		/// afterwards handed to SaDynamicDiskInfoDestroy.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDynamicDiskInfoCreate")]
		public static extern nint SaDynamicDiskInfoCreate(int type, int stripSize);

		[DllImport("saapi.dll", EntryPoint = "SaDynamicDiskInfoDestroy")]
		public static extern void SaDynamicDiskInfoDestroy(nint info);
		/// <summary>
		/// This call, SaCreateDiskGroup and SaTestLoadDynamicDisk take the same group name,
		/// device-name list, count and info handle. One prepared set of arguments can be passed to
		/// each in turn, with length kept equal to deviceName.Count.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaCheckRaid5")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaCheckRaid5(
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string groupName, 
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringListToNativeUTF16Array))]
			List<string> deviceName,int length, nint dynamicInfo);
		/// <summary>
		/// This returns a handle instead of a bool. The list crosses through
		/// StringListToNativeUTF16Array, so only length tells the size.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaCreateDiskGroup")]
		public static extern nint SaCreateDiskGroup(
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string groupName,
			[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(StringListToNativeUTF16Array))]
			List<string> deviceName, int length, nint dynamicInfo);

		[DllImport("saapi.dll", EntryPoint = "SaTestLoadDynamicDisk")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool SaTestLoadDynamicDisk(
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string groupName,
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringListToNativeUTF16Array))]
			List<string> deviceName, int length, nint dynamicInfo);

		#endregion

		#region FsRoot
		/// <summary>
		/// The fs-root handle collects devices one per SaFsRootAddDevice call. SaFsRootGetDevices
		/// returns them as another bare handle, and SaCreateLVMVolumeGroup takes the root.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFsRootCreate")]
		public static extern nint SaFsRootCreate();

		[DllImport("saapi.dll", EntryPoint = "SaDirectoryCreate")]
		public static extern nint SaDirectoryCreate();

		[DllImport("saapi.dll", EntryPoint = "SaFsRootAddDevice")]
		public static extern void SaFsRootAddDevice(nint fsroot, nint device);

		[DllImport("saapi.dll", EntryPoint = "SaFsRootGetDevices")]
		public static extern nint SaFsRootGetDevices(nint fsroot);
		#endregion

		#region FilePath
		/// <summary>
		/// Release with SaFilePathDestroy. recurse goes out as a four-byte BOOL.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFilePathCreate")]
		public static extern nint SaFilePathCreate(
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string path, bool recurse);

		[DllImport("saapi.dll", EntryPoint = "SaFilePathDestroy")]
		public static extern void SaFilePathDestroy(nint filepath);
		#endregion

		#region LoadFSFileParam

		/// <summary>
		/// The parameter handle is filled with SaLoadFSFileParamAddEntry and the
		/// SaDecompressParamSet* calls, then passed to SaLoadFSFile. Only settings made before that
		/// call can affect it. SaLoadFSFileParamDestroy takes the same handle afterwards.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaLoadFSFileParamCreate")]
		public static extern nint SaLoadFSFileParamCreate();

		/// <summary>
		/// filePath is a handle of the kind SaFilePathCreate returns, not a string.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaLoadFSFileParamAddEntry")]
		public static extern void SaLoadFSFileParamAddEntry(nint param, nint filePath);

		/// <summary>
		/// bNewVirtualVolume has no MarshalAs, so it goes out as a four-byte BOOL, unlike the
		/// one-byte flags elsewhere.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDecompressParamSetNewVirtualVolume")]
		public static extern void SaDecompressParamSetNewVirtualVolume(nint param, bool bNewVirtualVolume);

		[DllImport("saapi.dll", EntryPoint = "SaDecompressParamSetVolumeName")]
		public static extern void SaDecompressParamSetVolumeName(nint param,
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string volumeName);

		/// <summary>
		/// volumeID is an int, the same width as entry IDs.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDecompressParamSetVolumeID")]
		public static extern void SaDecompressParamSetVolumeID(nint param, int volumeID);

		[DllImport("saapi.dll", EntryPoint = "SaLoadFSFileParamDestroy")]
		public static extern void SaLoadFSFileParamDestroy(nint param);
		#endregion

		#region LoadFSFile
		[DllImport("saapi.dll", EntryPoint = "SaLoadFSFile")]
		public static extern nint SaLoadFSFile(nint param);

		[DllImport("saapi.dll", EntryPoint = "SaFVDEGetKeyFileEntryID")]
		public static extern int SaFVDEGetKeyFileEntryID(nint entry);
		[DllImport("saapi.dll", EntryPoint = "SaGetItemPath")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaGetItemPath(nint entry);

		/// <summary>
		/// The encryption probes return int, not a marshaled bool. Compare the result against
		/// values the native side defines rather than assuming 0 and 1.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaFVDEIsEncrypted")]
		public static extern int SaFVDEIsEncrypted(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaBDEIsEncrypted")]
		public static extern int SaBDEIsEncrypted(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaTrueCryptIsEncrypted")]
		public static extern int SaTrueCryptIsEncrypted(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaApfsVolumeIsEncrypted")]
		public static extern int SaApfsVolumeIsEncrypted(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaEntryGetFileSystemType")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaEntryGetFileSystemType(nint entry);

		/// <summary>
		/// SaEntryUnallocatedClusters returns an int, while SaEntryGetUnallocatedClusters returns a
		/// handle. Both take an entry.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaEntryUnallocatedClusters")]
		public static extern int SaEntryUnallocatedClusters(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaEntryGetUnallocatedClusters")]
		public static extern nint SaEntryGetUnallocatedClusters(nint entry);

		#endregion

		#region DataCaving
		/// <summary>
		/// The handle from this call is what SaDataCavingNewCustomType,
		/// SaDataCavingNewCustomTypeGetJsonFilePath and SaDataCavingNewCustomTypeSavaJosn take.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaTagDataCaving")]
		public static extern nint SaTagDataCaving();

		/// <summary>
		/// The result is the custType handle that the Desc, Ext, HeaderReg, FooterReg,
		/// DefaultLength and Offset setters below take. Each of those setters returns a further
		/// nint.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDataCavingNewCustomType")]
		public static extern nint SaDataCavingNewCustomType(nint dataCaving);

		[DllImport("saapi.dll", EntryPoint = "SaDataCavingNewCustomTypeDesc")]
		public static extern nint SaDataCavingNewCustomTypeDesc(nint custType, 
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string desc);

		[DllImport("saapi.dll", EntryPoint = "SaDataCavingNewCustomTypeExt")]
		public static extern nint SaDataCavingNewCustomTypeExt(nint custType, 
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string ext);

		[DllImport("saapi.dll", EntryPoint = "SaDataCavingNewCustomTypeHeaderReg")]
		public static extern nint SaDataCavingNewCustomTypeHeaderReg(nint custType, 
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string reg);

		[DllImport("saapi.dll", EntryPoint = "SaDataCavingNewCustomTypeFooterReg")]
		public static extern nint SaDataCavingNewCustomTypeFooterReg(nint custType,
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string reg);

		/// <summary>
		/// deflen is a 64-bit long, while the offset setter below takes a 32-bit int.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaDataCavingNewCustomTypeDefaultLength")]
		public static extern nint SaDataCavingNewCustomTypeDefaultLength(nint custType, long deflen);

		[DllImport("saapi.dll", EntryPoint = "SaDataCavingNewCustomTypeOffset")]
		public static extern nint SaDataCavingNewCustomTypeOffset(nint custType, int offset);

		[DllImport("saapi.dll", EntryPoint = "SaDataCavingNewCustomTypeGetJsonFilePath")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(NativeUTF16ToString))]
		public static extern string SaDataCavingNewCustomTypeGetJsonFilePath(nint dataCaving);

		[DllImport("saapi.dll", EntryPoint = "SaDataCavingNewCustomTypeSavaJosn")]
		public static extern void SaDataCavingNewCustomTypeSavaJosn(nint dataCaving);

		#endregion


		/// <summary>
		/// The array goes out through ByteArrayToNative, and length is passed separately. A
		/// 512-byte array passes 512, and the same rule holds for SaMemoryDataSet.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaMemoryDataCreate")]
		public static extern nint SaMemoryDataCreate([MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(ByteArrayToNative))]byte[] bytes, int length);
		[DllImport("saapi.dll", EntryPoint = "SaMemoryDataSet")]
		public static extern nint SaMemoryDataSet(nint handle,[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(ByteArrayToNative))]byte[] bytes, int length);

		#region Compound Data
		/// <summary>
		/// path goes out through StringToNativeUTF16. The result is the handle that
		/// SaCompounDataGetReader and SaCompounDataGetWriter take.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaCompoundDataCreate")]
		public static extern nint SaCompoundDataCreate(
			[MarshalAs(UnmanagedType.CustomMarshaler,MarshalTypeRef = typeof(StringToNativeUTF16))]
			string path);

		[DllImport("saapi.dll", EntryPoint = "SaCompounDataGetReader")]
		public static extern nint SaCompounDataGetReader(nint cd);

		[DllImport("saapi.dll", EntryPoint = "SaCompounDataGetWriter")]
		public static extern nint SaCompounDataGetWriter(nint cd);

		/// <summary>
		/// data must point to at least len bytes and stay pinned for the call. streamid and off are
		/// ulong, while len and the result are int.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaCompoundDataReaderRead")]
		public static unsafe extern int SaCompoundDataReaderRead(nint reader, ulong streamid, ulong off, byte* data, int len);

		/// <summary>
		/// The ulong result has the same type as the stream IDs taken by SaCompoundDataReaderRead
		/// and SaBlobFileSetStreamId. buf must hold len bytes.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaCompoundDataWriteStream")]
		public static unsafe extern ulong SaCompoundDataWriteStream(nint writer, byte* buf, int len);

		[DllImport("saapi.dll", EntryPoint = "SaCompoundDataWriterAllocate")]
		public static extern nint SaCompoundDataWriterAllocate(nint writer);

		[DllImport("saapi.dll", EntryPoint = "SaCompoundDataWriterOutStreamDestroy")]
		public static extern nint SaCompoundDataWriterOutStreamDestroy(nint writer);

		/// <summary>
		/// Like the other writer calls, this takes a raw pointer and an int byte count, so data
		/// must hold len bytes.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaCompoundDataWriterOutStreamWrite")]
		public static unsafe extern nint SaCompoundDataWriterOutStreamWrite(nint writer, byte* data, int len);

		[DllImport("saapi.dll", EntryPoint = "SaBlobFileCreate")]
		public static extern nint SaBlobFileCreate();
		/// <summary>
		/// A blob file gets a reader handle and a ulong stream ID through two separate setters.
		/// SaBlobFileGetStreamId reads the ID back.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaBlobFileSetReader")]
		public static extern void SaBlobFileSetReader(nint blobFile, nint reader);

		[DllImport("saapi.dll", EntryPoint = "SaBlobFileSetStreamId")]
		public static extern void SaBlobFileSetStreamId(nint blobFile, ulong id);

		[DllImport("saapi.dll", EntryPoint = "SaBlobFileGetStreamId")]
		public static extern ulong SaBlobFileGetStreamId(nint blobFile);

		/// <summary>
		/// This takes an entry, a compound-data handle and a progress handle from
		/// SaProgressWithCancelCreate, and returns a new root handle.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaGetDecompressRoot")]
		public static extern nint SaGetDecompressRoot(nint entry, nint compoundData, nint prog);

		[DllImport("saapi.dll", EntryPoint = "SaParseCompundDoc")]
		public static extern nint SaParseCompundDoc(nint doc);

		/// <summary>
		/// The random-access handle is a bare nint, and SaRandomAccessDestroy takes it back.
		/// </summary>
		[DllImport("saapi.dll", EntryPoint = "SaRandomAccessFromSaEntry")]
		public static extern nint SaRandomAccessFromSaEntry(nint entry);

		[DllImport("saapi.dll", EntryPoint = "SaRandomAccessDestroy")]
		public static extern void SaRandomAccessDestroy(nint file);
		#endregion

		#region Init
		/// <summary>
		/// With CharSet.Unicode the runtime binds this to LoadLibraryW on Windows. The result is a
		/// module handle, or zero on failure. SetLastError lets Marshal.GetLastWin32Error read the
		/// failure code right after the call.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern nint LoadLibrary(string lpFileName);

		private static bool _issaapiLoaded = false;
		private static nint _modptr = IntPtr.Zero;
		private static object _loadlock = new object();
		#endregion
	}
}
