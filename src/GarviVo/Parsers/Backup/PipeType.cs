/*
 * Two directions, BackUp (0, the default) and Restore (1), numbered by position.
 */
using System.Data.Common;
using GarviVo.Transfer;

namespace GarviVo.Parsers.Backup {
    public enum PipeType {
		BackUp,
		Restore,
	}
}
