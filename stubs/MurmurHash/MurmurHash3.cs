// Stand-in for System.Data.HashFunction.MurmurHash, which NuGet does not serve here: only the members
// this project calls (MurmurHash3Factory.Instance.Create()), a real MurmurHash3 (x86, 32-bit, seed 0)
// on top of the served System.Data.HashFunction.Core package.
using System.Data.HashFunction.Core;
using System.Data.HashFunction.Core.Utilities.UnifiedData;
using System.Threading;

namespace System.Data.HashFunction.MurmurHash
{
    public interface IMurmurHash3 : IHashFunction
    {
    }

    public interface IMurmurHash3Factory
    {
        IMurmurHash3 Create();
    }

    public sealed class MurmurHash3Factory : IMurmurHash3Factory
    {
        public static IMurmurHash3Factory Instance { get; } = new MurmurHash3Factory();

        public IMurmurHash3 Create() => new MurmurHash3_32();

        private sealed class MurmurHash3_32 : HashFunctionBase, IMurmurHash3
        {
            public override int HashSizeInBits => 32;

            protected override byte[] ComputeHashInternal(IUnifiedData data, CancellationToken cancellationToken)
            {
                byte[] bytes = data.ToArray(cancellationToken);
                const uint c1 = 0xcc9e2d51, c2 = 0x1b873593;
                uint h = 0;
                int blocks = bytes.Length / 4;
                for (int i = 0; i < blocks; i++)
                {
                    uint k = BitConverter.ToUInt32(bytes, i * 4);
                    k *= c1; k = (k << 15) | (k >> 17); k *= c2;
                    h ^= k; h = (h << 13) | (h >> 19); h = h * 5 + 0xe6546b64;
                }
                uint t = 0;
                int tail = blocks * 4;
                switch (bytes.Length & 3)
                {
                    case 3: t ^= (uint)bytes[tail + 2] << 16; goto case 2;
                    case 2: t ^= (uint)bytes[tail + 1] << 8; goto case 1;
                    case 1: t ^= bytes[tail]; t *= c1; t = (t << 15) | (t >> 17); t *= c2; h ^= t; break;
                }
                h ^= (uint)bytes.Length;
                h ^= h >> 16; h *= 0x85ebca6b; h ^= h >> 13; h *= 0xc2b2ae35; h ^= h >> 16;
                return BitConverter.GetBytes(h);
            }
        }
    }
}
