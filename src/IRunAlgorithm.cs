/*
 * Contract that turns one channel's run fluorescence into an array of doubles.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    public interface IRunAlgorithm
    {
        double[] Execute(RunChannelFlr channelFlr);
    }
}
