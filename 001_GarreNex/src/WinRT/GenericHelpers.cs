/*
 * Native-callable entry points let WinRT callers invoke managed implementations of three things:
 * an event handler that takes DataErrorsChangedEventArgs, a read-only list of char sequences, and
 * a mutable list of OutgoingVideoStream. Each method turns its ABI arguments (raw pointers,
 * interface pointers, size and pointer array pairs) into managed values. It then forwards them,
 * together with thisPtr, to the matching EventHandlerMethods, IReadOnlyListMethods or IListMethods
 * Abi_ helper and writes any result back through caller-supplied pointers. Every method reports
 * its outcome as an HRESULT: 0 on success, or the HRESULT of a caught exception after SetErrorInfo
 * has recorded it. Each class exposes Initialized, backed by a static readonly field filled from
 * Init().
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WinRT
{
    namespace GarreNexGenericHelpers
    {
        internal static partial class EventHandler_System_ComponentModel_DataErrorsChangedEventArgs
        {
            /// <summary>
            /// Reading this property touches the static field below, so Init() has run for this
            /// class by the time a value comes back.
            /// </summary>
            internal unsafe static bool Initialized => _initialized;
            /// <summary>
            /// The static initializer runs Init() once per class, and its result is kept for
            /// Initialized.
            /// </summary>
            private static readonly bool _initialized = Init();

            
            /// <summary>
            /// UnmanagedCallersOnly with stdcall makes this method reachable only through a native
            /// function pointer using the WinRT calling convention; managed code cannot call it
            /// directly.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
            private static unsafe int Do_Abi_Invoke(IntPtr thisPtr, IntPtr sender, IntPtr args)
            {
                try
                {
                    // The sender arrives as an inspectable pointer and becomes a plain object, and
                    // the args pointer goes through its own ABI converter; thisPtr tells the
                    // helper which managed delegate to invoke.
                    ABI.System.EventHandlerMethods<DataErrorsChangedEventArgs, IntPtr>.Abi_Invoke(thisPtr, MarshalInspectable<object>.FromAbi(sender), ABI.System.ComponentModel.DataErrorsChangedEventArgs.FromAbi(args));
                    
                }

                catch (Exception __exception__)
                {
                    // Error info is recorded before the HRESULT is computed, so a native caller
                    // that sees the failure code can also query the details.
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                // Zero is the success HRESULT, returned only when the invocation finished without
                // throwing.
                return 0;

            }

            
        }
    }
}
namespace WinRT
{
    namespace GarreNexGenericHelpers
    {
        internal static partial class IReadOnlyList_System_Collections_Generic_IEnumerable_char_
        {
            /// <summary>
            /// Reading this triggers the class's one-time Init() through the static field, as in
            /// the other helper classes here.
            /// </summary>
            internal unsafe static bool Initialized => _initialized;
            private static readonly bool _initialized = Init();

            /// <summary>
            /// Native GetAt entry: it reads one element by index and hands back an interface
            /// pointer for it.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static unsafe int Do_Abi_GetAt_0(nint thisPtr, uint index, nint* __return_value__)
            {
                // The out slot is cleared before the call, so if the helper throws, the caller is
                // left holding a null pointer and not leftover memory.
                System.Collections.Generic.IEnumerable<char> ____return_value__ = default;

                *__return_value__ = default;

                try
                {
                    // The helper resolves thisPtr to the managed list and reads the element.
                    // MarshalInterface then produces a native interface pointer for the
                    // IEnumerable<char>, and that pointer is what the caller receives.
                    ____return_value__ = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.Abi_GetAt_0(thisPtr, index);

                    *__return_value__ = MarshalInterface<global::System.Collections.Generic.IEnumerable<char>>.FromManaged(____return_value__);
                }
                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// Native IndexOf entry: it reports whether the value was found and, through a second
            /// pointer, its position.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static unsafe int Do_Abi_IndexOf_2(nint thisPtr, nint value, uint* index, byte* __return_value__)
            {
                // Both out pointers start at zero, so a thrown exception reports "not found" at
                // index 0 along with the failure HRESULT.
                bool ____return_value__ = default;

                *index = default;
                *__return_value__ = default;

                // A local receives the out index because a C# out argument cannot point straight
                // at native memory; *index is written only once the helper has returned normally.
                uint __index_inlocal = default;

                try
                {
                    // The native value pointer is converted to a managed IEnumerable<char> before
                    // the search. A found result becomes byte 1 and a miss becomes 0, since the
                    // ABI boolean is one byte.
                    ____return_value__ = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.Abi_IndexOf_2(thisPtr, MarshalInterface<global::System.Collections.Generic.IEnumerable<char>>.FromAbi(value), out __index_inlocal);

                    *index = __index_inlocal;
                    *__return_value__ = (byte)(____return_value__ ? 1 : 0);
                }
                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// Native GetMany entry: the caller passes a buffer of __itemsSize slots, and the
            /// number of elements written comes back through __return_value__.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static unsafe int Do_Abi_GetMany_3(nint thisPtr, uint startIndex, int __itemsSize, nint items, uint* __return_value__)
            {
                uint ____return_value__ = default;

                *__return_value__ = default;
                // The caller's buffer is viewed as a managed array with the same length, so the
                // helper can fill it by index.
                var __items = MarshalInterface<global::System.Collections.Generic.IEnumerable<char>>.FromAbiArray(((__itemsSize, items)));

                try
                {
                    // The helper fills the array starting at startIndex and returns a count. That
                    // count is forwarded unchanged as the method's result.
                    ____return_value__ = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.Abi_GetMany_3(thisPtr, startIndex, ref __items);
                    
                    // The filled managed array is copied back into the native buffer; without this
                    // step the caller's slots would never receive the elements.
                    MarshalInterface<global::System.Collections.Generic.IEnumerable<char>>.CopyManagedArray(__items, items);
                    

                    *__return_value__ = ____return_value__;
                }
                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// Native Size getter: it returns the element count as an unsigned 32-bit value.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static unsafe int Do_Abi_get_Size_1(nint thisPtr, uint* __return_value__)
            {
                uint ____return_value__ = default;

                *__return_value__ = default;

                try
                {
                    // The count comes from the helper, and the out pointer is written only after
                    // the helper returns normally.
                    ____return_value__ = ABI.System.Collections.Generic.IReadOnlyListMethods<global::System.Collections.Generic.IEnumerable<char>>.Abi_get_Size_1(thisPtr);

                    *__return_value__ = ____return_value__;
                }
                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

        }
    }
}
namespace WinRT
{
    namespace GarreNexGenericHelpers
    {
        internal static partial class IList_Azure_Communication_Calling_WindowsClient_OutgoingVideoStream
        {
            /// <summary>
            /// As in the other classes, reading Initialized guarantees the one-time Init() call for
            /// this class has happened.
            /// </summary>
            internal unsafe static bool Initialized => _initialized;
            private static readonly bool _initialized = Init();

            /// <summary>
            /// GetAt for the OutgoingVideoStream list. Because the element is a runtime class, it
            /// goes through its own ABI type's FromManaged converter and not through
            /// MarshalInterface.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static unsafe int Do_Abi_GetAt_0(nint thisPtr, uint index, nint* __return_value__)
            {
                Azure.Communication.Calling.WindowsClient.OutgoingVideoStream ____return_value__ = default;

                *__return_value__ = default;

                try
                {
                    // The element at index is read through the list behind thisPtr, then converted
                    // to a native pointer stored in the caller's slot.
                    ____return_value__ = ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_GetAt_0(thisPtr, index);

                    *__return_value__ = global::ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromManaged(____return_value__);
                }
                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// GetView returns the list as a read-only view, marshalled as an IReadOnlyList
            /// interface pointer.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static unsafe int Do_Abi_GetView_2(nint thisPtr, nint* __return_value__)
            {
                System.Collections.Generic.IReadOnlyList<Azure.Communication.Calling.WindowsClient.OutgoingVideoStream> ____return_value__ = default;

                *__return_value__ = default;

                try
                {
                    // The view object comes from the helper, and only after it returns is it
                    // converted and written out; a throw leaves the slot null.
                    ____return_value__ = ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_GetView_2(thisPtr);

                    *__return_value__ = MarshalInterface<global::System.Collections.Generic.IReadOnlyList<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>>.FromManaged(____return_value__);
                }
                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// IndexOf for OutgoingVideoStream follows the same zeroed-outputs pattern as the
            /// char-sequence list: a miss or an exception leaves both index and flag at 0.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static unsafe int Do_Abi_IndexOf_3(nint thisPtr, nint value, uint* index, byte* __return_value__)
            {
                bool ____return_value__ = default;

                *index = default;
                *__return_value__ = default;

                uint __index_inlocal = default;

                try
                {
                    // The native value is turned back into the managed OutgoingVideoStream before
                    // comparison, and the position is copied out only after a normal return.
                    ____return_value__ = ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_IndexOf_3(thisPtr, global::ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromAbi(value), out __index_inlocal);

                    *index = __index_inlocal;
                    *__return_value__ = (byte)(____return_value__ ? 1 : 0);
                }
                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// SetAt replaces the element at index; it has no out values, so its HRESULT is the
            /// only result.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static int Do_Abi_SetAt_4(nint thisPtr, uint index, nint value)
            {
                try
                {
                    // Converting the value inside the try means a conversion failure is also
                    // reported as an HRESULT instead of escaping to native code.
                    Azure.Communication.Calling.WindowsClient.OutgoingVideoStream ____value_local = global::ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromAbi(value);
                    ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_SetAt_4(thisPtr, index, ____value_local);
                    
                }

                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// InsertAt places the converted value at index, with the same in-try conversion as
            /// SetAt.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static int Do_Abi_InsertAt_5(nint thisPtr, uint index, nint value)
            {
                try
                {
                    Azure.Communication.Calling.WindowsClient.OutgoingVideoStream ____value_local = global::ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromAbi(value);
                    ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_InsertAt_5(thisPtr, index, ____value_local);
                    
                }

                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// RemoveAt takes only an index, so nothing needs converting before the helper call.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static int Do_Abi_RemoveAt_6(nint thisPtr, uint index)
            {
                try
                {
                    
                    ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_RemoveAt_6(thisPtr, index);
                    
                }

                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// Append adds the converted value at the end of the list behind thisPtr.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static int Do_Abi_Append_7(nint thisPtr, nint value)
            {
                try
                {
                    Azure.Communication.Calling.WindowsClient.OutgoingVideoStream ____value_local = global::ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromAbi(value);
                    ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_Append_7(thisPtr, ____value_local);
                    
                }

                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// RemoveAtEnd has no arguments beyond thisPtr; any failure from the helper, such as on
            /// an empty list, surfaces only as the returned HRESULT.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static int Do_Abi_RemoveAtEnd_8(nint thisPtr)
            {
                try
                {
                    
                    ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_RemoveAtEnd_8(thisPtr);
                    
                }

                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// Clear empties the list behind thisPtr and returns 0 when the helper finishes without
            /// throwing.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static int Do_Abi_Clear_9(nint thisPtr)
            {
                try
                {
                    
                    ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_Clear_9(thisPtr);
                    
                }

                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// GetMany for OutgoingVideoStream wraps the caller's buffer of __itemsSize slots and
            /// reports how many elements were written.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static unsafe int Do_Abi_GetMany_10(nint thisPtr, uint startIndex, int __itemsSize, nint items, uint* __return_value__)
            {
                uint ____return_value__ = default;

                *__return_value__ = default;
                // The native buffer is converted with the element type's own FromAbiArray, so the
                // array length matches __itemsSize.
                var __items = ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromAbiArray(((__itemsSize, items)));

                try
                {
                    ____return_value__ = ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_GetMany_10(thisPtr, startIndex, ref __items);
                    
                    // After the helper fills the array, its contents are copied back into the
                    // native buffer so the caller actually sees the elements.
                    Marshaler<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.CopyManagedArray(__items, items);
                    

                    *__return_value__ = ____return_value__;
                }
                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// ReplaceAll converts the whole native array inside the try and passes it to the
            /// helper, which receives every new element at once.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static int Do_Abi_ReplaceAll_11(nint thisPtr, int __itemsSize, nint items)
            {
                try
                {
                    // The size and pointer pair is turned into a managed array before the list is
                    // touched. For example, __itemsSize 3 gives a three-element array.
                    Azure.Communication.Calling.WindowsClient.OutgoingVideoStream[] __items = ABI.Azure.Communication.Calling.WindowsClient.OutgoingVideoStream.FromAbiArray(((__itemsSize, items)));
                    ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_ReplaceAll_11(thisPtr, __items);
                    
                }

                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

            /// <summary>
            /// Size getter for the OutgoingVideoStream list: its out value is cleared first and set
            /// only when the helper returns.
            /// </summary>
            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
            private static unsafe int Do_Abi_get_Size_1(nint thisPtr, uint* __return_value__)
            {
                uint ____return_value__ = default;

                *__return_value__ = default;

                try
                {
                    // The helper's count is copied out unchanged, so an empty list reports 0 with
                    // a success HRESULT.
                    ____return_value__ = ABI.System.Collections.Generic.IListMethods<global::Azure.Communication.Calling.WindowsClient.OutgoingVideoStream>.Abi_get_Size_1(thisPtr);

                    *__return_value__ = ____return_value__;
                }
                catch (Exception __exception__)
                {
                    ExceptionHelpers.SetErrorInfo(__exception__);
                    return ExceptionHelpers.GetHRForException(__exception__);
                }

                return 0;

            }

        }
    }
}
