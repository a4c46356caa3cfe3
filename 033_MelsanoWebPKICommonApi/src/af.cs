/*
 * Derives a 64-bit key from the assembly's identity and type metadata tokens, caches it in
 * encrypted form, and hands it only to callers from the same assembly. A() collects the public key
 * token, the UTF-16 assembly name and eight bytes interleaved from af's metadata token and a seed
 * from the SeedPart chain, hashes them, XORs the hash with a constant and stores it through
 * KeyHolder. KeyHolder keeps the value only as two scrambled ints, and its accessors repeat A()'s
 * caller checks, so reads from elsewhere get a fixed fallback value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class af
{
    /// <summary>
    /// Single shared cache; A() locks on it so concurrent first calls compute and store the key
    /// only once.
    /// </summary>
    private static KeyHolder keyHolder = new KeyHolder();

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long A()
    {
        // GetCallingAssembly needs NoInlining to report the real caller; a call from another
        // assembly or an untrusted frame gets 0, which looks the same as an uncomputed key.
        if (Assembly.GetCallingAssembly() != typeof(af).Assembly || !IsTrustedCaller())
            return 0;

        lock (keyHolder)
        {
            long key = keyHolder.Value;
            // Zero marks the cache as empty, so the first call computes and stores the key and
            // later calls just decode it.
            if (key == 0)
            {
                var assembly = Assembly.GetExecutingAssembly();
                var bytes = new List<byte>();

                AssemblyName assemblyName;
                // If GetName throws, the name is rebuilt from FullName so the simple name and
                // public key token are still available.
                try { assemblyName = assembly.GetName(); }
                catch { assemblyName = new AssemblyName(assembly.FullName); }

                var publicKeyToken = assemblyName.GetPublicKeyToken();
                // An unsigned assembly reports an empty token; treating it like null means no
                // token bytes are added.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                    publicKeyToken = null;

                if (publicKeyToken != null)
                    bytes.AddRange(publicKeyToken);

                bytes.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));

                // Metadata tokens depend on a type's position in the assembly's tables, so adding,
                // removing or reordering types can change both this token and the seed, and
                // therefore the key.
                int typeToken = GetToken(typeof(af));
                int seed = SeedPartB.Compute();
                // The eight bytes alternate between the type token and the seed in a fixed order;
                // swapping any two changes the hash.
                bytes.Add((byte)(typeToken >> 24));
                bytes.Add((byte)seed);
                bytes.Add((byte)typeToken);
                bytes.Add((byte)(seed >> 16));
                bytes.Add((byte)(typeToken >> 16));
                bytes.Add((byte)(seed >> 24));
                bytes.Add((byte)(typeToken >> 8));
                bytes.Add((byte)(seed >> 8));

                var count = bytes.Count;
                ulong hash = 0;

                // Each byte is folded in with add, shift-add and xor-shift steps on an unsigned
                // 64-bit value that wraps on overflow, then zeroed so the input does not stay in
                // the list.
                for (int index = 0; index != count; index++)
                {
                    hash += bytes[index];
                    hash += hash << 20;
                    hash ^= hash >> 12;
                    bytes[index] = 0;
                }
                // Final shift steps spread the influence of the last bytes across all 64 bits.
                hash += hash << 6;
                hash ^= hash >> 22;
                hash += hash << 30;

                key = (long)hash;
                key ^= 7002463653069349342L;
                keyHolder.Value = key;
            }
            return key;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsTrustedCaller()
    {
        if (!IsCallerFrameTrusted()) return false;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsCallerFrameTrusted()
    {
        var stackTrace = new StackTrace();
        // Frame 0 is this method, 1 is IsTrustedCaller and 2 is A or a KeyHolder accessor, so
        // frame 3 is whoever called that; NoInlining on each keeps this count correct.
        var frame = stackTrace.GetFrame(3);
        var method = frame == null ? null : frame.GetMethod();
        var declaringType = method == null ? null : method.DeclaringType;
        // A RuntimeMethodHandle frame means the call came through reflection and is rejected, as
        // are frames with no declaring type or from another assembly.
        if (declaringType == typeof(RuntimeMethodHandle)) return false;
        if (declaringType == null) return false;
        if (declaringType.Assembly != typeof(af).Assembly) return false;
        return true;
    }

    private static int GetToken(Type type)
    {
        return type.MetadataToken;
    }

    /// <summary>
    /// Seed parts call each other in a fixed chain without cycles (B to D to C, C to F and A, F to
    /// A, A to E), mixing the metadata tokens of these nested types; E uses tokens only, which ends
    /// the recursion.
    /// </summary>
    private sealed class SeedPartA
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return Mixer.XorSub(GetToken(typeof(SeedPartF)), GetToken(typeof(SeedPartE)) ^ Mixer.AddXor(GetToken(typeof(SeedPartA)), Mixer.XorDiff(GetToken(typeof(SeedPartD)), SeedPartE.Compute())));
        }
    }

    private sealed class SeedPartB
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return Mixer.XorDiff(Mixer.AddXor(GetToken(typeof(SeedPartA)), Mixer.XorDiff(GetToken(typeof(SeedPartB)), GetToken(typeof(SeedPartC)))), SeedPartD.Compute());
        }
    }

    private sealed class SeedPartC
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return Mixer.AddXor(Mixer.AddXor(SeedPartF.Compute(), Mixer.XorSub(GetToken(typeof(SeedPartC)), SeedPartA.Compute())), GetToken(typeof(SeedPartD)));
        }
    }

    private sealed class KeyHolder
    {
        private int low;
        private int high;

        internal KeyHolder()
        {
            Value = 0L;
        }

        internal long Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Calls from another assembly or an untrusted frame get a fixed value instead of
                // the decoded key.
                if (Assembly.GetCallingAssembly() != typeof(KeyHolder).Assembly) return 2918384L;
                if (!IsTrustedCaller()) return 2918384L;

                int[] keys = new int[4];
                keys[3] = 787116069;
                keys[1] = -684899806;
                keys[2] = -907188897;
                keys[0] = -2022071619;
                int first = low;
                int second = high;
                int delta = -1640531527;
                // Sum starts where the setter's 32 rounds end, delta times 32 wrapped to int, so
                // running the rounds backwards undoes each setter step and returns the stored
                // value unchanged.
                int sum = -957401312;

                for (int round = 0; round != 32; round++)
                {
                    // In C# + binds tighter than ^, so each step adds the shifted mix of the other
                    // half and XORs it with sum plus one of four round keys picked by sum's bits.
                    second -= ((first << 4) ^ (first >> 5)) + first ^ sum + keys[(sum >> 11) & 3];
                    sum -= delta;
                    first -= ((second << 4) ^ (second >> 5)) + second ^ sum + keys[sum & 3];
                }

                // Round keys are cleared after use so they do not remain in the local array.
                for (int index = 0; index != 4; index++)
                    keys[index] = 0;

                ulong result = ((ulong)second) << 32;
                result |= (uint)(first);
                return (long)result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Assembly.GetCallingAssembly() != typeof(KeyHolder).Assembly) return;
                if (!IsTrustedCaller()) return;

                int[] keys = new int[4];
                keys[1] = -684899806;
                keys[0] = -2022071619;
                keys[2] = -907188897;
                keys[3] = 787116069;
                int first;
                int second;
                int delta = -1640531527;
                // The low 32 bits go to first and the high 32 bits to second; the getter
                // recombines them in the same positions.
                first = (int)value;
                second = (int)(value >> 32);
                int sum = 0;

                for (int round = 0; round != 32; round++)
                {
                    first += ((second << 4) ^ (second >> 5)) + second ^ sum + keys[sum & 3];
                    sum += delta;
                    second += ((first << 4) ^ (first >> 5)) + first ^ sum + keys[(sum >> 11) & 3];
                }

                for (int index = 0; index != 4; index++)
                    keys[index] = 0;

                // Only the scrambled halves are kept in fields; the plain key is not stored.
                low = first;
                high = second;
            }
        }
    }

    private sealed class SeedPartD
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return Mixer.XorSub(GetToken(typeof(SeedPartD)), Mixer.XorDiff(Mixer.AddXor(GetToken(typeof(SeedPartC)), GetToken(typeof(SeedPartB))), Mixer.XorDiff(GetToken(typeof(SeedPartF)) ^ 1092629190, SeedPartC.Compute())));
        }
    }

    private sealed class SeedPartE
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return Mixer.XorDiff(GetToken(typeof(SeedPartE)), Mixer.XorSub(GetToken(typeof(SeedPartB)), Mixer.AddXor(GetToken(typeof(SeedPartA)), Mixer.XorDiff(GetToken(typeof(SeedPartF)), Mixer.XorSub(GetToken(typeof(SeedPartC)), GetToken(typeof(SeedPartD)))))));
        }
    }

    /// <summary>
    /// All three mixers use unchecked arithmetic, so overflow wraps instead of throwing even in a
    /// checked build.
    /// </summary>
    private static class Mixer
    {
        internal static int XorSub(int left, int right)
        {
            return unchecked(left ^ (right - 1025457379));
        }

        internal static int AddXor(int left, int right)
        {
            return unchecked((left + 1486402218) ^ (right + 1198181961));
        }

        internal static int XorDiff(int left, int right)
        {
            return unchecked(left ^ ((right + 1548908107) ^ (left - right)));
        }
    }

    private sealed class SeedPartF
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return unchecked(Mixer.XorDiff(Mixer.XorSub(SeedPartA.Compute() ^ 527758446, GetToken(typeof(SeedPartE))), Mixer.AddXor(GetToken(typeof(SeedPartB)) ^ GetToken(typeof(SeedPartD)), -1701978477)));
        }
    }
}
