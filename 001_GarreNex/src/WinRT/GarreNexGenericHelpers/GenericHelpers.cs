/*
 * Exposes managed collections to native callers as stdcall entry points, one static partial class
 * per element type: a mutable list of DependencyObject, read-only lists of RemoteParticipant,
 * string and OutgoingVideoStream, and enumerators of RemoteParticipant, OutgoingVideoStream and
 * CallVideoStream. Each entry point takes the native this pointer plus raw arguments, converts
 * incoming values with the element type's FromAbi or FromAbiArray, and hands the real work to the
 * matching IListMethods, IReadOnlyListMethods or IEnumeratorMethods member. Results go back out
 * through FromManaged or a copy into the caller's buffer. Status travels in the int return: 0 on
 * success, or an HRESULT built from a caught exception after its error info is recorded. Out
 * pointers are cleared first, so a failed call leaves them at default.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

using Windows.Foundation.Collections;

namespace WinRT.GarreNexGenericHelpers
{
    internal static partial class IList_Microsoft_UI_Xaml_DependencyObject
    {
        /// <summary>
        /// UnmanagedCallersOnly with the stdcall convention lets native code call this through a
        /// function pointer, but managed code cannot call it directly. An exception must not escape
        /// across that boundary, which is why every entry point here wraps its work in a catch-all
        /// that turns the exception into an int status.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetAt_0(global::System.IntPtr thisPtr, uint index, global::System.IntPtr* __return_value__)
        {
            // The managed element is held in a local so that it is converted to a native pointer
            // only after the lookup has returned normally.
            global::Microsoft.UI.Xaml.DependencyObject __retval = default;
            *__return_value__ = default;
            // The output was zeroed just above, before this try. If the lookup or the conversion
            // throws, the caller therefore reads a null pointer alongside the failing status, not
            // leftover memory.
            try
            {
                // IListMethods resolves thisPtr to the managed list and reads the element at
                // index. Any failure there, an invalid index included, arrives as an exception in
                // the catch below.
                __retval = ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_GetAt_0(thisPtr, index);
                *__return_value__ = ABI.Microsoft.UI.Xaml.DependencyObject.FromManaged(__retval);
            }
            catch (global::System.Exception __exception__)
            {
                // The exception is recorded as error info before it is reduced to a number, so the
                // native caller can fetch details beyond the bare code.
                ExceptionHelpers.SetErrorInfo(__exception__);
                // The HRESULT derived from the exception becomes the return value. Callers must
                // check it before using *__return_value__, which still holds its default.
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            // 0 means S_OK: the out pointer now holds the converted element.
            return 0;
        }

        /// <summary>
        /// Returns a read-only view of the list as a native interface pointer. The view is
        /// marshaled as a whole interface through MarshalInterface, not element by element.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetView_2(global::System.IntPtr thisPtr, global::System.IntPtr* __return_value__)
        {
            // The managed view is held here until the conversion below turns it into the pointer
            // the caller receives.
            global::System.Collections.Generic.IReadOnlyList<global::Microsoft.UI.Xaml.DependencyObject> __retval = default;
            *__return_value__ = default;
            // As in GetAt, a failure in either producing or marshaling the view returns an error
            // with the output left null.
            try
            {
                // The managed list behind thisPtr produces the view. This class only converts it
                // to a native interface pointer.
                __retval = ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_GetView_2(thisPtr);
                *__return_value__ = MarshalInterface<global::System.Collections.Generic.IReadOnlyList<global::Microsoft.UI.Xaml.DependencyObject>>.FromManaged(__retval);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// The result has two parts: the position goes through index, and found or not found goes
        /// through a byte. Both are cleared first, so a thrown exception leaves index 0 and false.
        /// The suffix 3, not 2, follows from GetView_2 taking that number in this interface.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_3(global::System.IntPtr thisPtr, global::System.IntPtr value, uint* index, byte* __return_value__)
        {
            // The found flag stays a managed bool until the ABI byte encoding is applied below.
            bool __retval = default;
            *index = default;
            *__return_value__ = default;
            // The managed call writes its position here. It is copied to *index only after the
            // call returns without throwing, so the caller never sees a partial result.
            uint __index = default;
            try
            {
                // The incoming native pointer is converted to a managed DependencyObject before
                // the search. For example, when the value sits third in the list, __index becomes
                // 2 and the byte becomes 1.
                __retval = ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_IndexOf_3(thisPtr, ABI.Microsoft.UI.Xaml.DependencyObject.FromAbi(value), out __index);
                *index = __index;
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            // Reaching here means both outputs were written; on a miss the byte is 0 and index
            // keeps whatever the managed call set.
            return 0;
        }

        /// <summary>
        /// Takes no out parameters, so it needs no unsafe context; the int status is its only
        /// output.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_SetAt_4(global::System.IntPtr thisPtr, uint index, global::System.IntPtr value)
        {
            // Conversion of the incoming value runs inside the try, so a bad pointer also becomes
            // an error status instead of an escaping exception.
            try
            {
                // The native value is converted first, then the element at index is replaced in
                // the managed list through IListMethods.
                ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_SetAt_4(thisPtr, index, ABI.Microsoft.UI.Xaml.DependencyObject.FromAbi(value));
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            // 0 tells the native caller the replacement took effect.
            return 0;
        }

        /// <summary>
        /// Inserts value before the element at index, shifting later elements up by one through the
        /// managed list.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_InsertAt_5(global::System.IntPtr thisPtr, uint index, global::System.IntPtr value)
        {
            // Any exception from conversion or insertion is turned into an HRESULT below.
            try
            {
                // Only the conversion happens here; range handling belongs to IListMethods, and
                // its failures come back as exceptions.
                ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_InsertAt_5(thisPtr, index, ABI.Microsoft.UI.Xaml.DependencyObject.FromAbi(value));
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Removes the element at index. It takes no value, so no marshaling is needed before
        /// delegating.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_RemoveAt_6(global::System.IntPtr thisPtr, uint index)
        {
            // The native caller gets only a status back, so the catch below is the sole way a
            // failed removal is reported.
            try
            {
                // Delegates directly with the raw uint index.
                ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_RemoveAt_6(thisPtr, index);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Adds value after the last element. The list grows by one only if the call returns 0.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_Append_7(global::System.IntPtr thisPtr, global::System.IntPtr value)
        {
            try
            {
                // The native pointer becomes a managed DependencyObject before it is appended.
                ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_Append_7(thisPtr, ABI.Microsoft.UI.Xaml.DependencyObject.FromAbi(value));
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Drops the final element. It takes only thisPtr, so the managed list alone decides what
        /// happens when it is empty.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_RemoveAtEnd_8(global::System.IntPtr thisPtr)
        {
            try
            {
                // Any exception here, including one raised for an empty list, becomes the returned
                // HRESULT.
                ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_RemoveAtEnd_8(thisPtr);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Empties the list behind thisPtr; success is signaled only by the 0 return.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_Clear_9(global::System.IntPtr thisPtr)
        {
            try
            {
                // No conversion is needed, because Clear passes only the object pointer.
                ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_Clear_9(thisPtr);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Fills a caller-owned buffer of __itemsSize slots at items, starting from the list
        /// position startIndex, and reports a count through __return_value__.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_10(global::System.IntPtr thisPtr, uint startIndex, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            // The count stays 0 in the output unless the managed call and the copy-back both
            // complete.
            uint __retval = default;
            *__return_value__ = default;
            // A managed array built from the caller's (size, pointer) pair stands in for the
            // native buffer during the managed call.
            global::Microsoft.UI.Xaml.DependencyObject[] __items = default;
            // This conversion runs before the try, ahead of the managed call, so the managed side
            // receives an array that mirrors the native buffer.
            __items = ABI.Microsoft.UI.Xaml.DependencyObject.FromAbiArray(
                (__itemsSize, items));
            try
            {
                // The array is passed by ref, so the managed call may fill or replace it. The
                // array that comes back is the one copied out next, and the returned uint is the
                // count it reports.
                __retval = ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_GetMany_10(thisPtr, startIndex, ref __items);
                // Copies the managed elements back into the native buffer. Without this step, the
                // caller's memory would never see what the managed call produced.
                Marshaler<global::Microsoft.UI.Xaml.DependencyObject>.CopyManagedArray(
                    __items,
                    items);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Replaces the whole list's contents with the caller's array of __itemsSize elements in
        /// one call.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static int Do_Abi_ReplaceAll_11(global::System.IntPtr thisPtr, int __itemsSize, global::System.IntPtr items)
        {
            try
            {
                // The entire native array is converted to managed objects inline, so a failure
                // while converting any element is caught together with a failure in the
                // replacement itself.
                ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_ReplaceAll_11(thisPtr, ABI.Microsoft.UI.Xaml.DependencyObject.FromAbiArray((__itemsSize, items)));
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Reports the element count. Its suffix is 1, which places it between GetAt_0 and
        /// GetView_2 in the numbering even though it is declared last in the class.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(global::System.IntPtr thisPtr, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            try
            {
                // The count comes straight from the managed list and needs no conversion beyond
                // the pointer write.
                __retval = ABI.System.Collections.Generic.IListMethods<global::Microsoft.UI.Xaml.DependencyObject>.Abi_get_Size_1(thisPtr);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Static readonly initialization runs Init exactly once per type, as part of the class's
        /// static initialization, before the first access to this field.
        /// </summary>
        private static readonly bool _initialized = Init();
        /// <summary>
        /// Reading this property forces that static initialization, so callers can use it to make
        /// sure Init has run before the entry points are needed.
        /// </summary>
        internal static bool Initialized => _initialized;

    }

    internal static partial class IReadOnlyList_Azure_Communication_Calling_WindowsClient_RemoteParticipant
    {
        /// <summary>
        /// Same GetAt shape as the DependencyObject list, but backed by IReadOnlyListMethods. The
        /// result is converted with RemoteParticipant's own marshaler.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetAt_0(global::System.IntPtr thisPtr, uint index, global::System.IntPtr* __return_value__)
        {
            global::Azure.Communication.Calling.WindowsClient.RemoteParticipant __retval = default;
            *__return_value__ = default;
            try
            {
                // The read-only list behind thisPtr supplies the element; any error, including a
                // bad index, surfaces as the exception caught below.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.Abi_GetAt_0(thisPtr, index);
                *__return_value__ = ABI.Azure.Communication.Calling.WindowsClient.RemoteParticipant.FromManaged(__retval);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Numbered 2 because this read-only interface has no GetView. Otherwise it mirrors the
        /// list IndexOf, with index and the found byte both cleared up front.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_2(global::System.IntPtr thisPtr, global::System.IntPtr value, uint* index, byte* __return_value__)
        {
            bool __retval = default;
            *index = default;
            *__return_value__ = default;
            uint __index = default;
            try
            {
                // The native value is converted to a RemoteParticipant before the search. The
                // found flag becomes 1 or 0 only after the call returns.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.Abi_IndexOf_2(thisPtr, ABI.Azure.Communication.Calling.WindowsClient.RemoteParticipant.FromAbi(value), out __index);
                *index = __index;
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Fills the caller's buffer from startIndex onward. The read-only list needs this as its
        /// only bulk read.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(global::System.IntPtr thisPtr, uint startIndex, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            global::Azure.Communication.Calling.WindowsClient.RemoteParticipant[] __items = default;
            // The caller's (size, pointer) pair is turned into a RemoteParticipant array before
            // the managed call sees it.
            __items = ABI.Azure.Communication.Calling.WindowsClient.RemoteParticipant.FromAbiArray(
                (__itemsSize, items));
            try
            {
                // The ref array may be filled or replaced by the managed call; the returned count
                // goes to the caller.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.Abi_GetMany_3(thisPtr, startIndex, ref __items);
                // Copy-back into native memory; without it, items would keep whatever it held on
                // entry.
                Marshaler<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.CopyManagedArray(
                    __items,
                    items);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Element count of the read-only list, converted only by writing through the pointer.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(global::System.IntPtr thisPtr, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            try
            {
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.Abi_get_Size_1(thisPtr);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Each partial class keeps its own flag, so initializing this type runs its Init
        /// independently of the other classes here.
        /// </summary>
        private static readonly bool _initialized = Init();
        internal static bool Initialized => _initialized;

    }

    internal static partial class IReadOnlyList_string
    {
        /// <summary>
        /// Strings cross the boundary through MarshalString, not a per-class ABI marshaler, but the
        /// flow otherwise matches the other GetAt entry points.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetAt_0(global::System.IntPtr thisPtr, uint index, global::System.IntPtr* __return_value__)
        {
            global::System.String __retval = default;
            *__return_value__ = default;
            try
            {
                // The managed string is fetched first; MarshalString then produces the native
                // handle the caller receives.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.Abi_GetAt_0(thisPtr, index);
                *__return_value__ = MarshalString.FromManaged(__retval);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// The incoming value is a native string handle. It is read into a managed string before
        /// the search.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_2(global::System.IntPtr thisPtr, global::System.IntPtr value, uint* index, byte* __return_value__)
        {
            bool __retval = default;
            *index = default;
            *__return_value__ = default;
            uint __index = default;
            try
            {
                // The comparison itself runs in IReadOnlyListMethods on the converted string, and
                // the position lands in __index.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.Abi_IndexOf_2(thisPtr, MarshalString.FromAbi(value), out __index);
                *index = __index;
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Bulk read of strings into the caller's buffer, starting at startIndex.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(global::System.IntPtr thisPtr, uint startIndex, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            global::System.String[] __items = default;
            // MarshalString builds the managed string array from the caller's (size, pointer)
            // pair.
            __items = MarshalString.FromAbiArray(
                (__itemsSize, items));
            try
            {
                // The ref array may come back filled or replaced; its count is what the caller
                // receives.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.Abi_GetMany_3(thisPtr, startIndex, ref __items);
                // The generic Marshaler for String writes the managed strings back into the native
                // buffer.
                Marshaler<global::System.String>.CopyManagedArray(
                    __items,
                    items);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// String count of the read-only list.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(global::System.IntPtr thisPtr, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            try
            {
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.String>.Abi_get_Size_1(thisPtr);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Same once-per-type static initialization as the other classes; Initialized exposes its
        /// result.
        /// </summary>
        private static readonly bool _initialized = Init();
        internal static bool Initialized => _initialized;
    }

    internal static partial class IReadOnlyList_Azure_Communication_Calling_WindowsClient_OutgoingVideoStream
    {
        /// <summary>
        /// GetAt for OutgoingVideoStream elements, using that type's ABI marshaler for the returned
        /// pointer.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetAt_0(global::System.IntPtr thisPtr, uint index, global::System.IntPtr* __return_value__)
        {
            global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream __retval = default;
            *__return_value__ = default;
            try
            {
                // The lookup happens in the managed read-only list. Conversion to native runs only
                // if that succeeds.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_GetAt_0(thisPtr, index);
                *__return_value__ = ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromManaged(__retval);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Same two-output search: index and a found byte, both defaulted before the try.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_IndexOf_2(global::System.IntPtr thisPtr, global::System.IntPtr value, uint* index, byte* __return_value__)
        {
            bool __retval = default;
            *index = default;
            *__return_value__ = default;
            uint __index = default;
            try
            {
                // The native value is converted to OutgoingVideoStream for the search; __index is
                // copied out only after success.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_IndexOf_2(thisPtr, ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromAbi(value), out __index);
                *index = __index;
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Bulk read of OutgoingVideoStream elements from startIndex into the caller's buffer.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(global::System.IntPtr thisPtr, uint startIndex, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream[] __items = default;
            // The native buffer becomes a managed OutgoingVideoStream array before the call.
            __items = ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromAbiArray(
                (__itemsSize, items));
            try
            {
                // The count from the managed call is held until the copy-back has finished.
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_GetMany_3(thisPtr, startIndex, ref __items);
                // If this copy throws, the catch returns an error and *__return_value__ stays 0,
                // even though the managed call already ran.
                Marshaler<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.CopyManagedArray(
                    __items,
                    items);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Reports how many OutgoingVideoStream elements the read-only list holds.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Size_1(global::System.IntPtr thisPtr, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            try
            {
                __retval = ABI.System.Collections.Generic.IReadOnlyListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_get_Size_1(thisPtr);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Static initialization runs Init once for this type.
        /// </summary>
        private static readonly bool _initialized = Init();
        internal static bool Initialized => _initialized;
    }

    internal static partial class IEnumerator_Azure_Communication_Calling_WindowsClient_RemoteParticipant
    {
        /// <summary>
        /// Enumerator advance: the bool result goes out as byte 1 or 0. The suffix 2 follows
        /// get_Current_0 and get_HasCurrent_1 in the numbering.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_MoveNext_2(global::System.IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;
            try
            {
                // The position lives in the managed enumerator behind thisPtr, so repeated calls
                // walk through the sequence.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.Abi_MoveNext_2(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Unlike the list GetMany, this takes no start index; it reads onward from the
        /// enumerator's own current position.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(global::System.IntPtr thisPtr, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            global::Azure.Communication.Calling.WindowsClient.RemoteParticipant[] __items = default;
            // The native buffer is mirrored as a RemoteParticipant array sized from __itemsSize.
            __items = ABI.Azure.Communication.Calling.WindowsClient.RemoteParticipant.FromAbiArray(
                (__itemsSize, items));
            try
            {
                // The managed enumerator fills the ref array and returns a count, which may be
                // smaller than the buffer near the end of the sequence.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.Abi_GetMany_3(thisPtr, ref __items);
                // Copies the results into the caller's memory before the count is published.
                Marshaler<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.CopyManagedArray(
                    __items,
                    items);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Returns the element at the current position as a native pointer converted by
        /// RemoteParticipant's marshaler.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Current_0(global::System.IntPtr thisPtr, global::System.IntPtr* __return_value__)
        {
            global::Azure.Communication.Calling.WindowsClient.RemoteParticipant __retval = default;
            *__return_value__ = default;
            try
            {
                // Reads Current from the managed enumerator. If there is no current element, that
                // surfaces here as an exception or a default value, depending on
                // IEnumeratorMethods.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.Abi_get_Current_0(thisPtr);
                *__return_value__ = ABI.Azure.Communication.Calling.WindowsClient.RemoteParticipant.FromManaged(__retval);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Tells the caller whether Current can be read, as byte 1 or 0.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_HasCurrent_1(global::System.IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;
            try
            {
                // The answer comes from the managed enumerator's state, which MoveNext and GetMany
                // advance.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.RemoteParticipant>.Abi_get_HasCurrent_1(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Same once-per-type initialization pattern as the list classes.
        /// </summary>
        private static readonly bool _initialized = Init();
        internal static bool Initialized => _initialized;

    }

    internal static partial class IEnumerator_Azure_Communication_Calling_WindowsClient_OutgoingVideoStream
    {
        /// <summary>
        /// Advance for the OutgoingVideoStream enumerator; the result is encoded as byte 1 or 0.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_MoveNext_2(global::System.IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;
            try
            {
                // Progress is kept in the managed enumerator behind thisPtr, not in this static
                // class.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_MoveNext_2(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Reads from the current position into the caller's buffer, with no start index.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(global::System.IntPtr thisPtr, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream[] __items = default;
            // The caller's (size, pointer) pair becomes a managed OutgoingVideoStream array before
            // the managed call runs.
            __items = ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromAbiArray(
                (__itemsSize, items));
            try
            {
                // The count returned here is published only after the copy-back below succeeds.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_GetMany_3(thisPtr, ref __items);
                // Without this copy, the native buffer would not receive the enumerated elements.
                Marshaler<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.CopyManagedArray(
                    __items,
                    items);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// The current OutgoingVideoStream goes out as a native pointer, null if the call fails.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Current_0(global::System.IntPtr thisPtr, global::System.IntPtr* __return_value__)
        {
            global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream __retval = default;
            *__return_value__ = default;
            try
            {
                // The element is read from the managed enumerator, then converted to native.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_get_Current_0(thisPtr);
                *__return_value__ = ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromManaged(__retval);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Reports whether a current element exists, as byte 1 or 0.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_HasCurrent_1(global::System.IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;
            try
            {
                // Reflects the managed enumerator's position after any earlier MoveNext or
                // GetMany.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_get_HasCurrent_1(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Static initialization runs Init once for this type.
        /// </summary>
        private static readonly bool _initialized = Init();
        internal static bool Initialized => _initialized;
    }

    internal static partial class IEnumerator_Azure_Communication_Calling_WindowsClient_CallVideoStream
    {
        /// <summary>
        /// Advance for the CallVideoStream enumerator, with the same byte encoding of the bool
        /// result.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_MoveNext_2(global::System.IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;
            try
            {
                // Each successful call moves the managed enumerator behind thisPtr one step
                // forward.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.CallVideoStream>.Abi_MoveNext_2(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Bulk read of CallVideoStream elements from the enumerator's current position into the
        /// caller's buffer.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_GetMany_3(global::System.IntPtr thisPtr, int __itemsSize, global::System.IntPtr items, uint* __return_value__)
        {
            uint __retval = default;
            *__return_value__ = default;
            global::Azure.Communication.Calling.WindowsClient.CallVideoStream[] __items = default;
            // The native buffer is converted to a managed CallVideoStream array before the managed
            // call.
            __items = ABI.Azure.Communication.Calling.WindowsClient.CallVideoStream.FromAbiArray(
                (__itemsSize, items));
            try
            {
                // The managed enumerator fills the ref array and returns how many elements it
                // produced.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.CallVideoStream>.Abi_GetMany_3(thisPtr, ref __items);
                // Writes the produced elements back into the caller's native buffer before the
                // count is set.
                Marshaler<global::Azure.Communication.Calling.WindowsClient.CallVideoStream>.CopyManagedArray(
                    __items,
                    items);
                *__return_value__ = __retval;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Returns the current CallVideoStream converted with its own ABI marshaler.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_Current_0(global::System.IntPtr thisPtr, global::System.IntPtr* __return_value__)
        {
            global::Azure.Communication.Calling.WindowsClient.CallVideoStream __retval = default;
            *__return_value__ = default;
            try
            {
                // Reads Current from the managed enumerator; conversion runs only if this
                // succeeds.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.CallVideoStream>.Abi_get_Current_0(thisPtr);
                *__return_value__ = ABI.Azure.Communication.Calling.WindowsClient.CallVideoStream.FromManaged(__retval);
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// Reports whether the enumerator is positioned on an element.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_get_HasCurrent_1(global::System.IntPtr thisPtr, byte* __return_value__)
        {
            bool __retval = default;
            *__return_value__ = default;
            try
            {
                // The managed enumerator decides the answer; this method only encodes it as a
                // byte.
                __retval = ABI.System.Collections.Generic.IEnumeratorMethods<global::Azure.Communication.Calling.WindowsClient.CallVideoStream>.Abi_get_HasCurrent_1(thisPtr);
                *__return_value__ = __retval ? (byte)1 : (byte)0;
            }
            catch (global::System.Exception __exception__)
            {
                ExceptionHelpers.SetErrorInfo(__exception__);
                return ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }

        /// <summary>
        /// The last of the per-type flags; Initialized lets callers force this class's Init to run.
        /// </summary>
        private static readonly bool _initialized = Init();
        internal static bool Initialized => _initialized;
    }
}
