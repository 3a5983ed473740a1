using System;

namespace DalsaNex
{
    /// <summary>
    /// Data and methods that hold data for a branch connection.
    /// </summary>
    class BranchConnectionData
    {
        // Connection properties
        public Guid ID;

        // Branch source properties
        public Guid branchSourceID;
        public ConnectorOrientation sourceOrientation;
        public string sourceConnectorName;

        // Branch sink properties
        public Guid SinkId;
        public string SinkConnectorName;

        // Branch IN/OUT properties
        public string inputname;
        public string outputname;

        // Rubberbanding properties
        public int sourceaddnum;
        public int sinkaddnum;

        // Branch visual properties
        public int zIndex;
        public string arrowsymbol;

        /// <summary>
        /// Like every field here, these stay at their defaults until a caller assigns them: Guid
        /// fields Guid.Empty, strings null, ints zero.
        /// </summary>
        public Guid newSourceID;
        public Guid newSinkID;

    }
}
