using System.Data.SQLite;
using System.Data.Common;
using GarviVo.FileUtil;
using GarviVo.Transfer;
using NamePipe;
using Ionic.Zlib;
using calriVioHelper.i;

namespace GarviVo.Parsers.Backup {
    /// <summary>
    /// Tells backup pipes apart from restore pipes.
    /// </summary>
    public enum PipeType {
		BackUp,
		Restore,
	}
}
