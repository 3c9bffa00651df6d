/*
 * Checks the network-free helpers in Tools: the word mapping for input types, address validation
 * and password hashing.
 */
using EnviroGuardRadar;

namespace EnviroGuardRadar.Tests;

public class ToolsTests
{
    [Fact]
    public void DigitalInputTypeConvertsToAndFromTheSensorsWords()
    {
        foreach (var (word, type) in new[] { ("leak", DigitalInputType.Leakage), ("smoke", DigitalInputType.Smoke), ("door", DigitalInputType.Door), ("none", DigitalInputType.None) })
        {
            Assert.Equal(word, Tools.Convert(type));
            // Parsing ignores case, since upper-case words map back to the same type.
            Assert.Equal(type, Tools.Convert(word.ToUpper()));
        }
        // An unknown word falls back to None.
        Assert.Equal(DigitalInputType.None, Tools.Convert("fire"));
    }

    [Fact]
    public void IsValidIPAcceptsOnlyFourPartsOfZeroTo255()
    {
        Assert.True(Tools.IsValidIP("192.168.0.255"));
        Assert.False(Tools.IsValidIP("192.168.0.256"));
        Assert.False(Tools.IsValidIP("192.168.0"));
        // A trailing dot makes a fifth, empty part, which is refused.
        Assert.False(Tools.IsValidIP("192.168.0.1."));
        Assert.False(Tools.IsValidIP(""));
    }

    [Fact]
    public void CreatePassHashIsUpperCaseSha1Hex() =>
        Assert.Equal("D033E22AE348AEB5660FC2140AEC35850C4DA997", Tools.CreatePassHash("admin"));
}
