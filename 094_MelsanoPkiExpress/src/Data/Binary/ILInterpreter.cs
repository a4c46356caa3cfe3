/*
 * Runs an interpreter over encoded method bodies and computes an assembly fingerprint. PumpEvents
 * drives the current frame one step at a time, and the token handlers decode an Int32Entry header
 * into a type conversion or a call. BuildArguments turns a plain object array into typed slots for
 * the method held in methodBody. DelegateFactory and DebugHook build delegate types and
 * DynamicMethod wrappers for reflected methods and cache them in dictionaries guarded by locks.
 * AssemblyFingerprint hashes the assembly's name, public key token and metadata tokens into a
 * long, and keeps it in a holder that stores the value as two encrypted ints behind caller checks.
 */
namespace Data.Binary
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Diagnostics;
    using System.Globalization;
    using StringResources;
    internal sealed partial class ILInterpreter
    {
        /// <summary>
        /// Calls to this method are removed at compile time unless the DEBUG symbol is defined, so
        /// it costs nothing in other builds; the body is empty in every build.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugLog(string message) { }
        /// <summary>
        /// The end offset is read once, from field d of the current frame's Source. Each pass
        /// applies any pending jump target to e, runs one step, and stops on Halted or when e has
        /// reached that end. For example, with d = 10, a step that leaves e at 10 and queues no
        /// jump ends the loop.
        /// </summary>
        private void PumpEvents()
        {
            long endOffset = currentFrame.Source.d;
            while (!Halted)
            {
                // A target queued by the previous step is moved into e and cleared before the next
                // step runs, so a branch takes effect exactly once.
                if (NullableUIntValue.HasValue)
                {
                    currentFrame.Source.e = NullableUIntValue.Value;
                    NullableUIntValue = null;
                }
                ExecuteWithLogging();
                // Testing HasValue as well means a jump queued by the last instruction before the
                // end offset is still carried out and not lost.
                if (currentFrame.Source.e >= endOffset && !NullableUIntValue.HasValue)
                    break;
            }
        }
        /// <summary>
        /// Scans the resolver's sequence in order and returns the first member whose a equals id.
        /// With duplicate ids the earliest wins, and null is returned when nothing matches.
        /// </summary>
        private o FindMemberById(int id)
        {
            foreach (o member in Resolver.VMG2OrkPRHVrhsq())
            {
                if (member.a == id) return member;
            }
            return null;
        }
        private void ApplyCachedArgument(TypedValue h)
        {
            wDEtxv81ExXDYnpQ8ogPxbbpt(arguments[1].hz5nznqpqdpvvznx7pp6hs2d5s4ehcl4PjA9IwIG51RCO2FMY9());
        }
        /// <summary>
        /// This method and its neighbours fit the ArgumentHandler shape (void, one TypedValue), so
        /// each can be stored as a handler; this one stores an array element with float as the
        /// element type.
        /// </summary>
        private void ProcessFloat(TypedValue h)
        {
            StoreArrayElement(typeof(float));
        }
        private void ProcessBoolFlag(TypedValue h)
        {
            ConvertToNativeInt(false);
        }
        private void ProcessNoArgs(TypedValue h)
        {
            StoreIndirect();
        }
        /// <summary>
        /// The header must be an Int32Entry, or the cast throws InvalidCastException. The popped
        /// value's a is converted to the resolved type, and the result goes to
        /// wDEtxv81ExXDYnpQ8ogPxbbpt.
        /// </summary>
        private void ActivateTypeFromToken(TypedValue h)
        {
            int token = ((Int32Entry)h).Number;
            Type t = ResolveTypeById(token, true);
            TypedValue item = ValueConverter.NwLyY0Frgzf95yF8FIwTdDShG(PopStack().a, t);
            wDEtxv81ExXDYnpQ8ogPxbbpt(item);
        }
        /// <summary>
        /// Packs two flags and an id into one 32-bit token. Bit 31 selects the tail path, bit 30 is
        /// passed there as hasThis, and the low 30 bits are the id. For example, 0xC0000005 gives
        /// tail = true, hasThis = true and id 5, while 0x00000007 gives id 7 on the normal path.
        /// </summary>
        private void DispatchCall(TypedValue h)
        {
            int token = ((Int32Entry)h).Number;
            bool tail = (token & int.MinValue) != 0;
            bool hasThis = (token & 0x40000000) != 0;
            // Masking must happen after both flags are read, otherwise the flag bits would be lost
            // before they are tested.
            token &= 0x3FFFFFFF;
            if (tail)
            {
                AvxbkqqQCBnBvxptLLhrM3ZV(token, null, null, hasThis);
            }
            else
            {
                // On the normal path hasThis is ignored: the c member of ExecuteWithLock's result
                // must be a CallFrame, which is then run by InvokeMethodBody.
                CallFrame m = (CallFrame)ExecuteWithLock(token).c;
                InvokeMethodBody(m);
            }
        }
        /// <summary>
        /// Immutable pair of an encoded uint id and an optional payload. The one-argument
        /// constructor leaves the payload null.
        /// </summary>
        private struct PendingCall
        {
            private readonly uint id;
            private readonly object payload;
            public PendingCall(uint encoded)
            {
                id = encoded; payload = null;
            }
            public PendingCall(uint encoded, object blockTag)
            {
                id = encoded; payload = blockTag;
            }
            public uint Id
            {
                get
                {
                    return id;
                }
            }
            public object Payload
            {
                get
                {
                    return payload;
                }
            }
        }
        /// <summary>
        /// Mutable holder pairing a name with a declared Type. Both start null until set.
        /// </summary>
        private sealed class NameTypePair
        {
            private string name;
            private Type declaredType;
            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }
            public Type DeclaredType
            {
                get
                {
                    return declaredType;
                }
                set
                {
                    declaredType = value;
                }
            }
        }
        /// <summary>
        /// Pairs an o member with the ArgumentHandler for it; both fields are public and can be
        /// reassigned.
        /// </summary>
        private sealed class HandlerEntry
        {
            public o member;
            public ArgumentHandler handler;
            public HandlerEntry(o pc, ArgumentHandler eh)
            {
                this.member = pc;
                this.handler = eh;
            }
        }
        /// <summary>
        /// Builds one TypedValue per parameter descriptor in methodBody.b. values must have at
        /// least that many entries, or indexing throws IndexOutOfRangeException. Each value is
        /// converted to either the declared type or its own runtime type. The first slot is then
        /// wrapped in a SlotValue when the method body's flag g is false and the type resolved from
        /// d is a value type. Every slot whose descriptor has b set is also wrapped, so slot 0 can
        /// end up wrapped twice.
        /// </summary>
        private TypedValue[] BuildArguments(object[] values)
        {
            var methodInfo = methodBody;
            var ph = methodInfo.b;
            var len = ph.Length;
            var result = new TypedValue[len];
            for (var index = 0; index < len; ++index)
            {
                var o = values[index];
                var s = ResolveTypeById(ph[index].a, false);
                Type type = null;
                var mt = TypeHelper.vjnyA0ja8KQwY9cezwat51E3arbo(s);
                // When the helper's result is SpecialTypes.a or passes the jW2F… predicate, the
                // declared type is kept, whatever the runtime type of the value.
                if ((object)mt == SpecialTypes.a
                    || SpecialTypes.jW2FCdXUPcwdiZYo1VIKp(mt))
                {
                    type = s;
                }
                else
                {
                    // Otherwise the value's runtime type is used, falling back to the declared
                    // type for null, since null has no runtime type.
                    type = o != null
                        ? o.GetType()
                        : s;
                }
                // The error is raised only when the declared type is by-ref and neither it nor its
                // element type accepts the runtime type. Every other case goes on to the
                // converter.
                if (o != null && !s.IsAssignableFrom(type)
                    && s.IsByRef && !s.GetElementType().IsAssignableFrom(type))
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, StringTable.GetString(487310598), type, s));
                }
                result[index] = ValueConverter.NwLyY0Frgzf95yF8FIwTdDShG(o, type);
            }
            if (!methodInfo.g && ResolveTypeById(methodInfo.d, false).IsValueType)
                result[0] = new SlotValue()
                {
                    a = result[0]
                };
            for (var index = 0; index < len; ++index)
            {
                // Descriptors with b set get their converted value placed inside a SlotValue, so
                // the slot holds a reference cell rather than the bare value.
                if (ph[index].b)
                    result[index] = new SlotValue()
                    {
                        a = result[index]
                    };
            }
            return result;
        }
        /// <summary>
        /// Orders key/value pairs by the supplied comparison on the values, breaking ties by key in
        /// reverse.
        /// </summary>
        private sealed class KeyedComparer<T0> : IComparer<KeyValuePair<int, T0>>
        {
            private readonly Comparison<T0> comparison;
            public KeyedComparer(Comparison<T0> comparison)
            {
                this.comparison = comparison;
            }
            public int Compare(KeyValuePair<int, T0> x, KeyValuePair<int, T0> y)
            {
                int num = this.comparison(x.Value, y.Value);
                // Ties compare y's key to x's, so equal values sort with the larger key first. For
                // example, (1, v) against (2, v) gives 2.CompareTo(1) = 1, which places key 2
                // ahead.
                if (num == 0) return y.Key.CompareTo(x.Key);
                return num;
            }
        }
        private struct BoolBox
        {
            public bool Value;
        }
        private delegate object CacheEntry(object target, object[] args);
        private delegate void ArgumentHandler(TypedValue header);
        /// <summary>
        /// Records once, at type initialization, whether DynamicMethod is a concrete type. Any
        /// exception during the check yields false instead of failing type initialization.
        /// </summary>
        private static class DynamicMethodSupport
        {
            public static readonly bool IsSupported;
            static DynamicMethodSupport()
            {
                try
                {
                    IsSupported = CheckDynamicMethodSupport();
                }
                catch
                {
                    IsSupported = false;
                }
            }
            /// <summary>
            /// Because this is not inlined, the typeof(DynamicMethod) reference is compiled only
            /// when the method is first called. A failure to load that type therefore surfaces
            /// inside the static constructor's try.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static bool CheckDynamicMethodSupport()
            {
                return !typeof(DynamicMethod).IsAbstract;
            }
        }
        /// <summary>
        /// Builds strongly typed delegate types for reflected methods. Handler0–Handler9 are void
        /// delegates over 0–9 parameters, and Getter0–Getter9 add a result as the last type
        /// argument. Each method's delegate type is cached together with its Invoke-style method.
        /// </summary>
        private static class DelegateFactory
        {
            private delegate void Handler0();
            private delegate void Handler1<in T1>(T1 p0);
            private delegate void Handler2<in T1, in T2>(T1 p0, T2 p1);
            private delegate void Handler3<in T1, in T2, in T3>(T1 p0, T2 p1, T3 p2);
            private delegate void Handler4<in T1, in T2, in T3, in T4>(T1 p0, T2 p1, T3 p2, T4 p3);
            private delegate void Handler5<in T1, in T2, in T3, in T4, in T5>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4);
            private delegate void Handler6<in T1, in T2, in T3, in T4, in T5, in T6>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, T6 p5);
            private delegate void Handler7<in T1, in T2, in T3, in T4, in T5, in T6, in T7>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, T6 p5, T7 p6);
            private delegate void Handler8<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, T6 p5, T7 p6, T8 p7);
            private delegate void Handler9<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8, in T9>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, T6 p5, T7 p6, T8 p7, T9 p8);
            private delegate TResult Getter0<out TResult>();
            private delegate TResult Getter9<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8, in T9, out TResult>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, T6 p5, T7 p6, T8 p7, T9 p8);
            private delegate TResult Getter1<in T1, out TResult>(T1 p0);
            private delegate TResult Getter2<in T1, in T2, out TResult>(T1 p0, T2 p1);
            private delegate TResult Getter3<in T1, in T2, in T3, out TResult>(T1 p0, T2 p1, T3 p2);
            private delegate TResult Getter4<in T1, in T2, in T3, in T4, out TResult>(T1 p0, T2 p1, T3 p2, T4 p3);
            private delegate TResult Getter5<in T1, in T2, in T3, in T4, in T5, out TResult>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4);
            private delegate TResult Getter6<in T1, in T2, in T3, in T4, in T5, in T6, out TResult>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, T6 p5);
            private delegate TResult Getter7<in T1, in T2, in T3, in T4, in T5, in T6, in T7, out TResult>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, T6 p5, T7 p6);
            private delegate TResult Getter8<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8, out TResult>(T1 p0, T2 p1, T3 p2, T4 p3, T5 p4, T6 p5, T7 p6, T8 p7);
            /// <summary>
            /// Maps each method to its delegate type and the MethodInfo used to invoke it. It is
            /// read and written only under a lock on itself.
            /// </summary>
            private static readonly Dictionary<MethodBase, KeyValuePair<Type, MethodInfo>> delegateCache = new Dictionary<MethodBase, KeyValuePair<Type, MethodInfo>>();
            /// <summary>
            /// The delegate is built through the (object, IntPtr) delegate constructor from the
            /// method's function pointer. The call therefore goes straight to that code, and target
            /// is the bound first argument. invokeMethod lets the caller invoke it by reflection.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static object CreateDelegate(object target, MethodBase method, out MethodInfo invokeMethod)
            {
                var entry = GetOrCreateDelegateType(method);
                var result = (Delegate)Activator.CreateInstance(entry.Key, target, method.MethodHandle.GetFunctionPointer());
                invokeMethod = entry.Value;
                return result;
            }
            /// <summary>
            /// The whole lookup and build happens inside the lock, so two threads cannot both miss
            /// the cache and Add the same key. Dictionary.Add would throw on the duplicate.
            /// </summary>
            private static KeyValuePair<Type, MethodInfo> GetOrCreateDelegateType(MethodBase method)
            {
                lock (delegateCache)
                {
                    KeyValuePair<Type, MethodInfo> entry;
                    if (delegateCache.TryGetValue(method, out entry)) return entry;
                    // Constructors are not MethodInfo and so count as void, which selects a
                    // Handler delegate.
                    var returnType = (method as MethodInfo)?.ReturnType ?? VoidType;
                    var hasReturn = returnType != VoidType;
                    var ps = method.GetParameters();
                    // At most nine parameters are allowed, because the largest delegate shapes
                    // take nine arguments (Getter9 also carries the result type).
                    if (ps.Length > 9)
                        throw new Exception(string.Format(CultureInfo.CurrentCulture, StringTable.GetString(487309951), ps.Length));
                    // Check the types
                    var parameters = new Type[ps.Length + (hasReturn ? 1 : 0)];
                    for (var i = 0; i < ps.Length; i++)
                    {
                        var st = ps[i].ParameterType;
                        // By-ref and pointer types cannot be generic type arguments, so such
                        // methods are rejected before MakeGenericType is attempted.
                        if (st.IsByRef || st.IsPointer)
                            throw new Exception(StringTable.GetString(487310029));
                        parameters[i] = st;
                    }
                    // Append the return type if not void.
                    if (hasReturn)
                    {
                        parameters[parameters.Length - 1] = returnType;
                    }
                    // The array length decides the shape. For example, bool M(int, string) gives
                    // [int, string, bool], length 3, hence Getter2<int, string, bool>, and void
                    // M(int) gives [int], hence Handler1<int>.
                    var actionType = hasReturn ? GetGenericDelegateType(parameters) : GetDelegateType(parameters);
                    // The invoke method is looked up by a name taken from StringTable and is
                    // cached together with the type.
                    var invoke = actionType.GetMethod(StringTable.GetString(487309598));
                    entry = new KeyValuePair<Type, MethodInfo>(actionType, invoke);
                    delegateCache.Add(method, entry);
                    return entry;
                }
            }
            /// <summary>
            /// Length counts parameters plus the result, so 1 means only a result (Getter0) and 10
            /// means nine parameters (Getter9). The caller never passes more than 10, so null is
            /// not reached from there.
            /// </summary>
            private static Type GetGenericDelegateType(Type[] types)
            {
                switch (types.Length)
                {
                    case 1:  return typeof(Getter0<>).MakeGenericType(types);
                    case 2:  return typeof(Getter1<,>).MakeGenericType(types);
                    case 3:  return typeof(Getter2<,,>).MakeGenericType(types);
                    case 4:  return typeof(Getter3<,,,>).MakeGenericType(types);
                    case 5:  return typeof(Getter4<,,,,>).MakeGenericType(types);
                    case 6:  return typeof(Getter5<,,,,,>).MakeGenericType(types);
                    case 7:  return typeof(Getter6<,,,,,,>).MakeGenericType(types);
                    case 8:  return typeof(Getter7<,,,,,,,>).MakeGenericType(types);
                    case 9:  return typeof(Getter8<,,,,,,,,>).MakeGenericType(types);
                    case 10: return typeof(Getter9<,,,,,,,,,>).MakeGenericType(types);
                    default: return null;
                }
            }
            /// <summary>
            /// Length is the parameter count alone, from 0 (the non-generic Handler0) to 9; longer
            /// arrays give null.
            /// </summary>
            private static Type GetDelegateType(Type[] types)
            {
                switch (types.Length)
                {
                    case 0:  return typeof(Handler0);
                    case 1:  return typeof(Handler1<>).MakeGenericType(types);
                    case 2:  return typeof(Handler2<,>).MakeGenericType(types);
                    case 3:  return typeof(Handler3<,,>).MakeGenericType(types);
                    case 4:  return typeof(Handler4<,,,>).MakeGenericType(types);
                    case 5:  return typeof(Handler5<,,,,>).MakeGenericType(types);
                    case 6:  return typeof(Handler6<,,,,,>).MakeGenericType(types);
                    case 7:  return typeof(Handler7<,,,,,,>).MakeGenericType(types);
                    case 8:  return typeof(Handler8<,,,,,,,>).MakeGenericType(types);
                    case 9:  return typeof(Handler9<,,,,,,,,>).MakeGenericType(types);
                    default: return null;
                }
            }
        }
        /// <summary>
        /// Emits and caches small DynamicMethod wrappers that forward every argument to a reflected
        /// method or constructor. Separate caches keep call and callvirt wrappers apart for the
        /// same method.
        /// </summary>
        private static class DebugHook
        {
            private static readonly Dictionary<MethodBase, MethodInfo> wrapperCache = new Dictionary<MethodBase, MethodInfo>();
            private static readonly Dictionary<MethodBase, MethodInfo> virtualWrapperCache = new Dictionary<MethodBase, MethodInfo>();
            /// <summary>
            /// A single lock on wrapperCache guards both caches. The cache is picked from the
            /// requested virt before virt may be forced off, so a value-type wrapper requested as
            /// virtual is stored in the virtual cache. DynamicMethod derives from MethodInfo, so it
            /// can be stored directly.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static MethodBase GetOrEmitWrapper(ILInterpreter pc, MethodSignatureInfo method, MethodBase info, bool virt)
            {
                lock (wrapperCache)
                {
                    MethodInfo result;
                    var cache = virt ? virtualWrapperCache : wrapperCache;
                    if (cache.TryGetValue(info, out result)) return result;
                    var returnType = info is MethodInfo
                        ? ((MethodInfo)info).ReturnType
                        : VoidType;
                    var ps = info.GetParameters();
                    Type[] parameters;
                    // Static methods take exactly their declared parameters. Instance methods get
                    // the declaring type prepended as argument 0, which carries the receiver.
                    if (info.IsStatic)
                    {
                        parameters = new Type[ps.Length];
                        for (var i = 0; i < ps.Length; i++)
                        {
                            parameters[i] = ps[i].ParameterType;
                        }
                    }
                    else
                    {
                        parameters = new Type[ps.Length + 1];
                        var st = info.DeclaringType;
                        if (st.IsValueType)
                        {
                            // We cannot use `virt == true' because opcodes like `Callvirt' cannot be 
                            // used with a value type.
                            // To mimic this behavior, we must create a new type that is a reference to 
                            // this value type.
                            st = st.MakeByRefType();
                            virt = false;
                        }
                        parameters[0] = st;
                        for (var i = 0; i < ps.Length; i++)
                        {
                            parameters[i + 1] = ps[i].ParameterType;
                        }
                    }
                    // The owner type comes from method.d, and skipVisibility is true so the
                    // wrapper can call non-public members of that owner.
                    var dm = new DynamicMethod(string.Empty, returnType, parameters, pc.ResolveTypeById(method.d, true), true);
                    var ilgen = dm.GetILGenerator();
                    // For example, instance int Foo(string) on class C yields (C, string) → int
                    // with IL ldarg 0, ldarg 1, call or callvirt Foo, ret. For a struct S the
                    // first parameter is S& and plain call is used.
                    for (var i = 0; i < parameters.Length; i++)
                    {
                        ilgen.Emit(OpCodes.Ldarg, i);
                    }
                    if (info is ConstructorInfo)
                    {
                        ilgen.Emit(virt
                            ? OpCodes.Callvirt
                            : OpCodes.Call, (ConstructorInfo)info);
                    }
                    else
                    {
                        ilgen.Emit(virt
                            ? OpCodes.Callvirt
                            : OpCodes.Call, (MethodInfo)info);
                    }
                    ilgen.Emit(OpCodes.Ret);
                    cache.Add(info, dm);
                    return dm;
                }
            }
        }
        /// <summary>
        /// Dictionary key combining a method with a virtual flag, so the same method can be cached
        /// once per call kind. Equality uses MethodBase ==, and the hash XORs the two parts'
        /// hashes.
        /// </summary>
        private struct MethodKey : IEquatable<MethodKey>
        {
            private readonly MethodBase method;
            private readonly bool isVirtual;
            public MethodKey(MethodBase info, bool isVirtual)
            {
                method = info;
                this.isVirtual = isVirtual;
            }
            public MethodBase Method
            {
                get
                {
                    return this.method;
                }
            }
            public bool IsVirtual
            {
                get
                {
                    return this.isVirtual;
                }
            }
            public override int GetHashCode()
            {
                return this.Method.GetHashCode() ^ this.IsVirtual.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                if (obj is MethodKey)
                {
                    var t = (MethodKey)obj;
                    return Equals(t);
                }
                return false;
            }
            public bool Equals(MethodKey other)
            {
                return this.Method == other.Method && this.IsVirtual == other.IsVirtual;
            }
        }
    }
    /// <summary>
    /// Keeps the top byte of a metadata token, which names its table, and clears the 24-bit row
    /// index. For example, 0x06000012 becomes 0x06000000.
    /// </summary>
    internal static class BitMasks
    {
        public static int GetTokenTable(int token)
        {
            return token & ~0x00FFFFFF;
        }
    }
}
namespace App.Integrity
{
    /// <summary>
    /// Computes a long from this assembly's identity and the metadata tokens of its nested types,
    /// caches it in an encrypted holder, and hands it only to callers inside this assembly.
    /// </summary>
    internal static class AssemblyFingerprint
    {
        private static ProtectedValueHolder holder = new ProtectedValueHolder();
        /// <summary>
        /// Returns 0 when the immediate caller's assembly is not this one or the stack check fails.
        /// NoInlining keeps GetCallingAssembly and the fixed stack depth pointing at the real
        /// caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long ComputeFingerprint()
        {
            var callerAssembly = System.Reflection.Assembly.GetCallingAssembly();
            var thisAssembly = typeof(AssemblyFingerprint).Assembly;
            if (callerAssembly != thisAssembly || !IsCallerTrusted())
            {
                return 0L;
            }
            // The holder is locked for the whole read, compute and store sequence, so concurrent
            // first calls compute and store the value once.
            System.Threading.Monitor.Enter(holder);
            try
            {
                var result = holder.ProtectedValue;
                // Zero means not yet computed. A computed result of exactly 0 would therefore be
                // recomputed on every call.
                if (result == 0L)
                {
                    var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                    var all = new System.Collections.Generic.List<byte>();
                    System.Reflection.AssemblyName name;
                    try
                    {
                        name = currentAssembly.GetName();
                    }
                    catch
                    {
                        // If GetName throws, the name is parsed from FullName instead, so the hash
                        // still has a Name to use.
                        name = new System.Reflection.AssemblyName(currentAssembly.FullName);
                    }
                    var pbKey = name.GetPublicKeyToken();
                    // An empty token is treated like a missing one, and only a non-empty token
                    // contributes bytes.
                    if (pbKey != null && pbKey.Length == 0) pbKey = null;
                    if (pbKey != null) all.AddRange(pbKey);
                    // The simple name is added as UTF-16 bytes, two per character.
                    all.AddRange(System.Text.Encoding.Unicode.GetBytes(name.Name));
                    var typeToken = GetMetadataToken(typeof(AssemblyFingerprint));
                    var mixValue = MixerOne.ComputeMixOne();
                    // Eight bytes alternate between the type token and the mix value in a fixed,
                    // shuffled byte order. For example, a token 0x02000005 contributes 0x00, 0x05,
                    // 0x02 and 0x00 at the token positions.
                    all.Add((byte)(typeToken >> 16));
                    all.Add((byte)(mixValue >> 24));
                    all.Add((byte)typeToken);
                    all.Add((byte)mixValue);
                    all.Add((byte)(typeToken >> 24));
                    all.Add((byte)(mixValue >> 8));
                    all.Add((byte)(typeToken >> 8));
                    all.Add((byte)(mixValue >> 16));
                    var count = all.Count;
                    var hash = (ulong)0;
                    // Each byte is added into a 64-bit accumulator, followed by a left-shift add
                    // of 20 and a right-shift XOR of 12. The list entry is set to 0 once consumed,
                    // so the input bytes do not stay in the list.
                    for (var index = 0; index != count; index++)
                    {
                        hash += all[index];
                        hash += (hash << 20);
                        hash ^= (hash >> 12);
                        all[index] = 0;
                    }
                    // Final mixing over the whole accumulator after all bytes, then the result is
                    // XORed with a fixed constant before caching.
                    hash += (hash << 6);
                    hash ^= (hash >> 22);
                    hash += (hash << 30);
                    result = (long)hash;
                    result ^= -351195371515980119L;
                    holder.ProtectedValue = result;
                }
                return result;
            }
            finally { System.Threading.Monitor.Exit(holder); }
        }
        /// <summary>
        /// Thin wrapper that adds one stack frame. CheckCallingFrame's frame index counts on it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsCallerTrusted()
        {
            if (!CheckCallingFrame())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Frame 0 is this method, 1 is IsCallerTrusted, and 2 is ComputeFingerprint or the
        /// holder's accessor. Frame 3 is therefore whoever called that entry point, and it must be
        /// declared in this assembly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool CheckCallingFrame()
        {
            var stackTrace = new System.Diagnostics.StackTrace();
            var frame = stackTrace.GetFrame(3);
            var method = frame == null ? null : frame.GetMethod();
            var declaring = method == null ? null : method.DeclaringType;
            var thisAssembly = typeof(AssemblyFingerprint).Assembly;
            // A declaring type of RuntimeMethodHandle, as on a reflection invoke, is rejected
            // explicitly. A missing frame, method or type is also rejected.
            if (declaring == typeof(System.RuntimeMethodHandle)) return false;
            if (declaring == null
                || declaring.Assembly != thisAssembly
                )
            {
                return false;
            }
            return true;
        }
        private static int GetMetadataToken(System.Type type)
        {
            return type.MetadataToken;
        }
        /// <summary>
        /// Mixer classes derive ints from the metadata tokens of the Mixer types through MixOps.
        /// The call chain runs One to Six to Five to Two and Three to Four. ComputeMixFour reads
        /// only tokens, so there is no cycle and each result is fixed for a given build.
        /// </summary>
        private sealed class MixerOne
        {
            public MixerOne()
            {
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int ComputeMixOne()
            {
                return MixOps.XorOfDifference(MixOps.SubtractXorAdd(GetMetadataToken(typeof(MixerThree)), MixOps.XorOfDifference(GetMetadataToken(typeof(MixerOne)), GetMetadataToken(typeof(MixerFive)))), MixerSix.ComputeMixSix());
            }
        }
        private sealed class MixerTwo
        {
            public MixerTwo()
            {
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int ComputeMixTwo()
            {
                return MixOps.XorOfDifference(MixOps.XorWithDifference(MixerThree.ComputeMixThree() ^ 527758446, GetMetadataToken(typeof(MixerFour))), MixOps.SubtractXorAdd(GetMetadataToken(typeof(MixerOne)) ^ GetMetadataToken(typeof(MixerSix)), 286370000));
            }
        }
        private sealed class MixerThree
        {
            public MixerThree()
            {
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int ComputeMixThree()
            {
                return MixOps.XorWithDifference(GetMetadataToken(typeof(MixerTwo)), GetMetadataToken(typeof(MixerFour)) ^ MixOps.SubtractXorAdd(GetMetadataToken(typeof(MixerThree)), MixOps.XorOfDifference(GetMetadataToken(typeof(MixerSix)), MixerFour.ComputeMixFour())));
            }
        }
        private sealed class MixerFour
        {
            public MixerFour()
            {
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int ComputeMixFour()
            {
                return MixOps.XorOfDifference(GetMetadataToken(typeof(MixerFour)), MixOps.XorWithDifference(GetMetadataToken(typeof(MixerOne)), MixOps.SubtractXorAdd(GetMetadataToken(typeof(MixerThree)), MixOps.XorOfDifference(GetMetadataToken(typeof(MixerTwo)), MixOps.XorWithDifference(GetMetadataToken(typeof(MixerFive)), GetMetadataToken(typeof(MixerSix)))))));
            }
        }
        private sealed class MixerFive
        {
            public MixerFive()
            {
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int ComputeMixFive()
            {
                return MixOps.SubtractXorAdd(MixOps.SubtractXorAdd(MixerTwo.ComputeMixTwo(), MixOps.XorWithDifference(GetMetadataToken(typeof(MixerFive)), MixerThree.ComputeMixThree())), GetMetadataToken(typeof(MixerSix)));
            }
        }
        private sealed class MixerSix
        {
            public MixerSix()
            {
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int ComputeMixSix()
            {
                return MixOps.XorWithDifference(GetMetadataToken(typeof(MixerSix)), MixOps.XorOfDifference(MixOps.SubtractXorAdd(GetMetadataToken(typeof(MixerFive)), GetMetadataToken(typeof(MixerOne))), MixOps.XorOfDifference(GetMetadataToken(typeof(MixerTwo)) ^ 1600568999, MixerFive.ComputeMixFive())));
            }
        }
        /// <summary>
        /// Fixed integer mixes. In C#, + and - bind tighter than ^, which shapes each formula, and
        /// all arithmetic wraps on overflow because the code is unchecked by default.
        /// </summary>
        private static class MixOps
        {
            /// <summary>
            /// Evaluates as first ^ (second + 1170225201).
            /// </summary>
            internal static int XorWithDifference(int first, int second)
            {
                return first ^ second + 1170225201;
            }
            /// <summary>
            /// Evaluates as (first + 1224187875) ^ (second - 1174596144).
            /// </summary>
            internal static int SubtractXorAdd(int first, int second)
            {
                return first + 1224187875 ^ second - 1174596144;
            }
            /// <summary>
            /// Evaluates as first ^ ((second + 1906397972) ^ (first - second)).
            /// </summary>
            internal static int XorOfDifference(int first, int second)
            {
                return first ^ (second + 1906397972 ^ first
                                                    - second);
            }
        }
        /// <summary>
        /// Stores one long as two ints scrambled by a 32-round Feistel-style cipher with a fixed
        /// four-int key. The getter reverses the setter's steps.
        /// </summary>
        private sealed class ProtectedValueHolder
        {
            private int encryptedLow;
            private int encryptedHigh;
            internal ProtectedValueHolder()
            {
                // Storing 0 goes through the setter, so the fields hold the encrypted form of 0
                // rather than raw zeros. This succeeds because both the caller and frame 3 lie in
                // this assembly.
                this.ProtectedValue = 0L;
            }
            /// <summary>
            /// Calls from another assembly, or a failed stack check, get a fixed constant from the
            /// getter, and the setter ignores them.
            /// </summary>
            internal long ProtectedValue
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    var callerAssembly = System.Reflection.Assembly.GetCallingAssembly();
                    var thisAssembly = typeof(ProtectedValueHolder).Assembly;
                    if (callerAssembly != thisAssembly)
                    {
                        return 2918384L;
                    }
                    if (!IsCallerTrusted())
                    {
                        return 2918384L;
                    }
                    var key = new int[] { 1883687486, 1334876475, 207692035, 634478579 };
                    var low = this.encryptedLow;
                    var high = this.encryptedHigh;
                    var sum = -957401312;
                    var delta = -1640531527;
                    // Runs the setter's round in reverse: high is undone before low, with
                    // subtraction, and sum steps backwards from a fixed starting value. The key
                    // index is taken from sum before and after the step, mirroring the setter.
                    for (var round = 0; round != 32; round++)
                    {
                        high -= (low << 4 ^ low >> 5)
                                + low
                                ^ sum
                                + key[sum >> 11 & 3];
                        sum -= delta;
                        low -= (high << 4 ^ high >> 5)
                               + high
                               ^ sum
                               + key[sum & 3];
                    }
                    // The key array is cleared after use, leaving no copy of it in this heap
                    // array.
                    for (var index = 0; index != 4; index++)
                    {
                        key[index] = 0;
                    }
                    // low is cast to uint so a negative value is not sign-extended over the high
                    // half. For example, low = -1 becomes 0xFFFFFFFF in bits 0–31 only.
                    var result = (ulong)high << 32;
                    result |= (uint)low;
                    return (long)result;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    var callerAssembly = 
                        System.Reflection.Assembly.GetCallingAssembly();
                    var thisAssembly = 
                        typeof(ProtectedValueHolder).Assembly;
                    if (callerAssembly != thisAssembly)
                    {
                        return;
                    }
                    if (!IsCallerTrusted())
                    {
                        return;
                    }
                    var key = 
                        new int[]
                    {
                        1883687486
                        , 
                        1334876475
                        , 
                        207692035
                        , 
                        634478579
                    };
                    // (int)value keeps the low 32 bits. The arithmetic shift by 32 then leaves the
                    // high 32 bits for the other half.
                    var low = (int)value;
                    var high = 
                        (int)(value >> 32)
                        ;
                    var sum = 0;
                    var delta = -1640531527;
                    // Each round mixes high into low with key[sum & 3], advances sum by delta,
                    // then mixes low into high with key[(sum >> 11) & 3].
                    for (var round = 0; round != 32; round++)
                    {
                        low += (high << 4 ^ high >> 5) 
                            + high ^ sum 
                            + key[sum & 3];
                        sum += delta;
                        high += (low << 4 ^ low >> 5) 
                            + low ^ sum 
                            + key[sum >> 11 & 3];
                    }
                    // The key is cleared before the ciphertext is stored, as in the getter.
                    for (var index = 0; index != 4; ++index) key[index] = 0;
                    this.encryptedLow = low;
                    this.encryptedHigh = high;
                }
            }
        }
    }
}
