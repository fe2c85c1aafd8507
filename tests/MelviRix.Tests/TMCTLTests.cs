/*
 * Tests that talk to TMCTLComm directly, with no server: opening by address with a model
 * predicate, a parsed query, receiving a 5000-byte block, and refusal of a wrong model, an empty
 * address, and device search.
 */
using System.Collections.Generic;
using System.Linq;
using MelviRix.TMCTL;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// TMCTLComm over the tmctl stand-in (stubs/tmctl, bin/libtmctl.so).
    /// </summary>
    public class TMCTLTests
    {
        [Fact]
        public void OpensQueriesAndReceivesABlockWithoutItsTail()
        {
            var comm = new TMCTLComm();
            // The third argument decides whether the reported model is accepted; when it is, model
            // holds it.
            Assert.True(comm.Open("127.0.0.1", 8, model => model == "TM0001"));
            Assert.Equal("TM0001", comm.model);

            int opc = 0;
            // QueryValue parses the reply with the given TryParse delegate and stores the result
            // in opc.
            Assert.True(comm.QueryValue("*OPC?", int.TryParse, ref opc));
            Assert.Equal(1, opc);

            byte[] block;
            Assert.True(comm.Send(":WAVEFORM:DATA?"));
            Assert.True(comm.ReceiveBlockData(out block, 1));
            Assert.Equal(5000, block.Length);
            // Casting i to byte makes the expected pattern run 0 to 255 and wrap, so any shifted
            // or extra byte fails the comparison.
            Assert.Equal(Enumerable.Range(0, 5000).Select(i => (byte)i), block);
            comm.Close();
        }

        [Fact]
        public void RefusesAnotherModelAndAnEmptyAddress()
        {
            var comm = new TMCTLComm();
            // A rejected model makes Open return false and leaves model empty.
            Assert.False(comm.Open("127.0.0.1", 8, model => model == "OTHER"));
            Assert.Equal("", comm.model);

            var none = new TMCTLComm();
            // An empty address fails to open, and the failure shows as a non-zero lastErrCode.
            Assert.False(none.Open(""));
            Assert.NotEqual(0, none.lastErrCode);

            List<string> found;
            // Returns 0 and reports one reachable address.
            Assert.Equal(0, new TMCTLComm().SearchDevices(8, 4, out found));
            Assert.Equal(new[] { "127.0.0.1" }, found);
        }
    }
}
