/*
 * Declares matching read callbacks, one writing through a raw pointer and one into a managed byte
 * array.
 */
using System;

namespace VALMELOR.Logical;

public unsafe delegate int EntryReadHookUnsafe(int id, UInt64 offset, byte* buf, int len);
public delegate int EntryReadHook(int id, UInt64 offset, byte[] buf, int len);
