using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.Resource
{
    /// <summary>What the batch download fetches: every unit's files, and the other files by group.</summary>
    public class BatchDownloadFileEntity
    {
        public long[] UnitIdArray { get; set; } = new long[0];
        public Dictionary<string, List<string>> FilePathDictionary { get; set; } = new Dictionary<string, List<string>>();
    }
}
