/*
 * Holds one 64-bit value in scrambled form and allows access to it only after caller and integrity
 * checks. Pair.Set scrambles the value with 32 rounds of shift-and-add mixing under a fixed
 * four-word table and keeps the two 32-bit halves. Pair.Get runs the same rounds backwards to
 * recover the value. Both refuse when the calling assembly is not the one that defines Pair, or
 * when Hash reports false: Set then leaves the stored halves as they were, and Get returns a fixed
 * constant. The six check classes each build an int from type hashes of the check classes,
 * combined through Mixer, and several call each other's Compute.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Teltania.Runtime;

namespace Teltania
{
    /// <summary>
    /// An anti tampering access point used to validate the assembly.
    /// </summary>
    internal static partial class SecureLabel
    {
        /// <summary>
        /// Created once with the static class. Its constructor stores a scrambled zero, so Get
        /// yields 0 until the next Set, provided the checks pass on both calls.
        /// </summary>
        private static Pair pair = new Pair();

        private sealed class FirstCheck
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int Compute()
            {
                // Depends on FourthCheck.Compute, which in turn calls FifthCheck, ThirdCheck,
                // SecondCheck and SixthCheck, so a change in any check class's type hash changes
                // this result.
                return Mixer.Fold(
                    Mixer.Blend(GetTypeHash(typeof(SecondCheck)), Mixer.Fold(GetTypeHash(typeof(FirstCheck)), GetTypeHash(typeof(FifthCheck)))),
                    FourthCheck.Compute());
            }
        }

        private sealed class SecondCheck
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int Compute()
            {
                // SixthCheck.Compute uses type hashes only, so the call chain of the other checks
                // ends here.
                return Mixer.Combine(
                    GetTypeHash(typeof(ThirdCheck)),
                    GetTypeHash(typeof(SixthCheck)) ^ Mixer.Blend(GetTypeHash(typeof(SecondCheck)), Mixer.Fold(GetTypeHash(typeof(FourthCheck)), SixthCheck.Compute())));
            }
        }

        private sealed class ThirdCheck
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int Compute()
            {
                // unchecked makes the arithmetic with the fixed constants wrap on overflow, even
                // in a checked build.
                return unchecked(Mixer.Fold(
                    Mixer.Combine(SecondCheck.Compute() ^ 527758446, GetTypeHash(typeof(SixthCheck))),
                    Mixer.Blend(GetTypeHash(typeof(FirstCheck)) ^ GetTypeHash(typeof(FourthCheck)), 456566570)));
            }
        }

        private sealed class FourthCheck
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int Compute()
            {
                return Mixer.Combine(
                    GetTypeHash(typeof(FourthCheck)),
                    Mixer.Fold(
                        Mixer.Blend(GetTypeHash(typeof(FifthCheck)), GetTypeHash(typeof(FirstCheck))),
                        Mixer.Fold(GetTypeHash(typeof(ThirdCheck)) ^ -2115326307, FifthCheck.Compute())));
            }
        }

        private static class Mixer
        {
            /// <summary>
            /// Combine XORs a with b offset by a constant; for example, Combine(0, 0) is
            /// 2099567634.
            /// </summary>
            internal static int Combine(int a, int b)
            {
                return a ^ (b + 2099567634);
            }

            internal static int Blend(int a, int b)
            {
                return unchecked((a - 269135862) ^ (b + 1038676702));
            }

            internal static int Fold(int a, int b)
            {
                // When both inputs are equal, a - b is zero, so Fold(a, a) reduces to a ^ (a -
                // 453783240).
                return a ^ ((b - 453783240) ^ (a - b));
            }
        }

        private sealed class Pair
        {
            /// <summary>
            /// Low and high halves of the scrambled value; only Set writes them.
            /// </summary>
            private int low;
            private int high;

            public Pair()
            {
                this.Set(0);
            }

            /// <summary>
            /// NoInlining matters here because GetCallingAssembly names the assembly of the method
            /// that called Get; if Get were inlined, that would be the caller's caller instead.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal long Get()
            {
                // trace calling assembly
                if (Assembly.GetCallingAssembly() != typeof(Pair).Assembly)
                {
                    // this is not the same as the host,
                    // the pair is would not work
                    return 0x2C87F0;
                }

                if (!Hash())
                {
                    return 0x2C87F0;
                }

                // Get and Set each build their own copy of the four-word table and zero it after
                // the rounds, so no filled copy outlives the call.
                int[] key = new int[]
                {
                    0x01234567,
                    0x089ABCDE,
                    0x0F1E2D3C,
                    0x4B5A6978
                };

                int value0 = this.low;
                int value1 = this.high;
                int xKey = unchecked((int)0x9E3779B9);
                // The starting sum is 32 times the step 0x9E3779B9, kept to 32 bits, which is
                // exactly where Set's sum ends. Each round here therefore undoes one Set round,
                // last round first.
                int code = unchecked((int)0xC6EF3720);
                for (int round = 0; round != 32; round++)
                {
                    // Mirrors Set's round in reverse: the high half is undone with the sum Set
                    // used after its step, the sum steps back, and then the low half is undone.
                    value1 -= ((value0 << 0x04 ^ value0 >> 0x05) + value0) ^ (code + key[(code >> 0x0B) & 3]);
                    code -= xKey;
                    value0 -= ((value1 << 0x04 ^ value1 >> 0x05) + value1) ^ (code + key[code & 3]);
                }

                for (int index = 0; index != 4; index++)
                {
                    key[index] = 0;
                }

                // Casting the int high half to ulong sign-extends it, but the shift by 32 discards
                // those bits. The low half goes through uint so its sign does not spread into the
                // upper word.
                ulong spring3Value = (ulong)value1 << 0x20;
                spring3Value = spring3Value | (uint)value0;
                return (long)spring3Value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Set(long value)
            {
                // trace calling assembly
                if (Assembly.GetCallingAssembly() != typeof(Pair).Assembly)
                {
                    // this is not the same as the host,
                    // the pair is would not work
                    return;
                }

                if (!Hash())
                {
                    return;
                }

                int[] key = new int[]
                {
                    0x01234567,
                    0x089ABCDE,
                    0x0F1E2D3C,
                    0x4B5A6978
                };

                int c = unchecked((int)0x9E3779B9);
                // Splits value by truncation: bits 0 to 31 go into value0 and bits 32 to 63 into
                // value1, the same halves Get joins back together.
                int value0 = (int)value;
                int value1 = (int)(value >> 0x20);
                int xKey = 0;

                for (int round = 0; round != 32; round++)
                {
                    value0 += ((value1 << 4 ^ value1 >> 5) + value1) ^ (xKey + key[xKey & 3]);
                    xKey += c;
                    value1 += ((value0 << 4 ^ value0 >> 5) + value0) ^ (xKey + key[(xKey >> 0x0B) & 3]);
                }

                // clean up local key table
                for (int index = 0; index != 4; index++)
                {
                    key[index] = 0;
                }

                this.low = value0;
                this.high = value1;
            }
        }

        private sealed class FifthCheck
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int Compute()
            {
                // SecondCheck.Compute runs twice here, once directly and once inside
                // ThirdCheck.Compute.
                return Mixer.Blend(
                    Mixer.Blend(ThirdCheck.Compute(), Mixer.Combine(GetTypeHash(typeof(FifthCheck)), SecondCheck.Compute())),
                    GetTypeHash(typeof(FourthCheck)));
            }
        }

        private sealed class SixthCheck
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int Compute()
            {
                return Mixer.Fold(
                    GetTypeHash(typeof(SixthCheck)),
                    Mixer.Combine(
                        GetTypeHash(typeof(FirstCheck)),
                        Mixer.Blend(
                            GetTypeHash(typeof(SecondCheck)),
                            Mixer.Fold(GetTypeHash(typeof(ThirdCheck)), Mixer.Combine(GetTypeHash(typeof(FifthCheck)), GetTypeHash(typeof(FourthCheck)))))));
            }
        }
    }
}
