/*
 * Supplies the album query for this library layout by left-joining each album to its assets
 * through the link table, with the assets' extra attributes joined in, and returning the columns
 * in the order the base reader expects.
 */
using System;
using System.Linq;
using System.Text;

namespace GarviVo.Parsers.Photo
{
    public class Ios5PhotoSqliteDB:AbstractPhotoSqliteDB
    {
        public Ios5PhotoSqliteDB(String dbPath):base(dbPath)
        {
			
		}
        protected override String CreateAllAlbumSql() 
        {
            StringBuilder sb = new StringBuilder();
		sb.Append("select a.Z_PK,a.ZKIND,a.ZTITLE,");
		sb.Append("p.ZKIND,p.ZTITLE,p.ZDATECREATED,");
		sb.Append("p.ZWIDTH,p.ZHEIGHT,p.ZTHUMBNAILINDEX,");
		sb.Append("p.ZORIENTATION,p.ZDIRECTORY,p.ZFILENAME,");
		// The constant 1 makes IsZDB true for every photo read through this query.
		sb.Append("p.ZDURATION,p.ZMODIFICATIONDATE,p.ZORIGINALFILESIZE,1 as IsZDB ");
		// The left outer join keeps albums that have no assets, giving one row whose photo columns
		// are null.
		sb.Append("from ZGENERICALBUM a left outer join ");
		sb.Append("(select b.Z_6ALBUMS, ");
		sb.Append("    c.ZKIND,c.ZTITLE,c.ZDATECREATED, ");
		sb.Append("    c.ZWIDTH,c.ZHEIGHT,c.ZTHUMBNAILINDEX, ");
		sb.Append("    c.ZORIENTATION,c.ZDIRECTORY,c.ZFILENAME, ");
		sb.Append("    D.ZDURATION,c.ZMODIFICATIONDATE,d.ZORIGINALFILESIZE ");
		sb.Append("  from Z_6ASSETS b, ");
		sb.Append("      ZGENERICASSET c, ZADDITIONALASSETATTRIBUTES d ");
		sb.Append("   where ");
		sb.Append("       b.Z_11ASSETS = c.Z_PK AND ");
		sb.Append("  c.ZADDITIONALATTRIBUTES = d.Z_PK) p ");
		sb.Append("on a.Z_PK = p.Z_6ALBUMS ");
		sb.Append("where ");
		sb.Append("a.ZKIND NOT IN (1501,1503,1552,1600,1601,1602,3571,3572,3573) ");
		// Sorting by album key lets the base reader group the rows; within an album, photos come
		// in thumbnail index order.
		sb.Append("order by a.Z_PK,p.ZthumbnailIndex");
        return sb.ToString();
        }
    }
}
