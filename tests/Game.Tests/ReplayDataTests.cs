using System.Text;
using Xunit;

public class ReplayDataTests
{
    // Replay data is stored compressed: what goes in must come back out unchanged.
    [Fact]
    public void CompressedReplayIsRestored()
    {
        byte[] data = Encoding.UTF8.GetBytes(new string('a', 300) + "{\"events\":[1,2,3,1,2,3,1,2,3]}" + new string('b', 200));
        byte[] packed = LzfCodec.Compress(data);
        Assert.True(packed.Length < data.Length);
        Assert.Equal(data, LzfCodec.Decompress(packed));
    }
}
