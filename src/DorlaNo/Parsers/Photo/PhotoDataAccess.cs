/*
 * Builds, but does not run, the SQLite command that lists the assets shown for one photo album in
 * the device's photo library database. GetAlbumSql first builds a column list and an album query
 * from the major number of currentVersion and the album's AlbumType. It probes the schema through
 * CheckTableFieldIsExist, CheckTableNameisExist, CheckCloudMaster and CheckFieldExixts, so one
 * code path copes with tables and columns that differ between databases. Albums with a positive
 * key get a command bound to @albumKey through a join table. Negative keys, or an AlbumKind of
 * 1552, instead get library-wide or filtered queries that reuse the same column list and sort
 * descending. The method reads shared state such as currentVersion, _photoConnection, _ipod,
 * _iosVersion and AssetTable, and writes _cameraBurstKey whenever it prepares a command for a
 * camera-roll album.
 */
using CalrivioCom;
using CalrivioCom.Transfer;
using DorlaNo.Usbmux;
using GarviVo;
using ImobierPodLib.Model;
using ImobierPodLib.Parsers.Photo;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using IOBackupManager;
using DorlaNo.Parsers.Model;
using ImobierPodLib.iTunes.Constants;

namespace DorlaNo.Parsers.Photo
{
    public partial class PhotoDataAccess
    {
        /// <summary>
        /// Works in two phases. The version chain fills field, the comma-separated column list, and
        /// sql, a query for members of one album. The key test at the end then either binds that
        /// query to the album key or replaces it with a library-wide or filtered query. The
        /// returned command is not executed here. It is null when no branch produced text, when
        /// construction threw, or when the key and album type match neither final branch.
        /// </summary>
        private SQLiteCommand GetAlbumSql(NewPhotoAlbum photoAlbum)
        {
            // Substituted as {1} into "ZSAVEDASSETTYPE in ({1})" in every camera-roll query from
            // version 6 up. Editing this list changes which saved-asset types count as camera-roll
            // items on all of those versions at once.
            string photoType = "0,3,6,256";
            // Stays empty when no version branch matches, as for a major number below 5. An empty
            // sql is what later leaves command null.
            string sql = "";
            // Reused after the version chain as the column list of every filtered query in the
            // negative-key branch. Whatever list the matching version and album type chose here is
            // therefore also the list those queries return.
            string field = "";
            // Assigned only at the two construction points near the end of the method. Every other
            // outcome returns null.
            SQLiteCommand command = null;
            // The flag only affects versions 5 to 7, where it adds ZAVALANCHEUUID to the list.
            // From version 8 up, the column is written straight into each list whatever this
            // returns.
            bool isUUid = GetUUidResult();
            string avalancheUuidColumn = "";
            // ZIMPORTEDBY is selected only when the column exists in this database, so the same
            // code can run against schemas that lack it. The leading comma in importedByColumn lets
            // it be concatenated straight after the previous column.
            bool isImportedBy = CheckTableFieldIsExist("ZADDITIONALASSETATTRIBUTES", "ZIMPORTEDBY");
            string importedByColumn = "";
            if (isImportedBy)
            {
                importedByColumn = ",ZIMPORTEDBY";
            }
            // Appended only in the negative-key branch, after the query's final ORDER BY, which
            // turns the sort into a descending one. Album-member queries from the positive-key
            // branch keep ascending order.
            string desc = " DESC";
            if (isUUid)
            {
                avalancheUuidColumn = ",ZAVALANCHEUUID";
            }

            // Branches are matched on the major number alone. A version such as 4.3 matches none
            // of them, so field and sql stay empty.
            if (currentVersion.Major == 5)
            {
                // Version 5 has no camera-roll case. Every album, camera roll included, is read
                // through the Z_6ASSETS join table filtered by @albumKey.
                field = @"a.Z_PK,ZDATECREATED,a.ZKIND,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,
                                        b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME" + avalancheUuidColumn + "";
                sql = @"select  {0}
                                        FROM ZGENERICASSET as a 
                                        left join ZADDITIONALASSETATTRIBUTES b
                                        ON a.zadditionalattributes=b.Z_PK 
                                        where a.Z_PK IN(select Z_11ASSETS FROM Z_6ASSETS WHERE Z_6ALBUMS=@albumKey)
                                        AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED";
                // string.Format puts the column list in place of {0}. The query text must contain
                // no other braces, because string.Format throws FormatException on an unmatched
                // brace.
                sql = string.Format(sql, field);
            }
            else if (currentVersion.Major == 6)
            {
                // Camera-roll queries filter the whole asset table by saved type instead of going
                // through a join table. They therefore contain no @albumKey, and the parameter
                // check later adds none.
                if (photoAlbum.AlbumType == AlbumTypeEnum.CameraRoll)
                {
                    // The version-6 camera-roll list and the list used for other albums below are
                    // the same text.
                    field = @"a.Z_PK,ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,
                                        b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,b.ZDURATION" + avalancheUuidColumn + "";
                    sql = @"SELECT  {0}
                                            FROM ZGENERICASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK WHERE ZSAVEDASSETTYPE in ({1}) order by ZDATECREATED ";
                    sql = string.Format(sql, field, photoType);
                }
                else
                {
                    field = @"a.Z_PK,ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,
                                        b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,b.ZDURATION" + avalancheUuidColumn + "";
                    // Other albums on version 6 go through Z_8ASSETS, and only rows with both a
                    // directory and a file name are kept.
                    sql = @"select {0}
                                        FROM ZGENERICASSET as a 
                                        left join ZADDITIONALASSETATTRIBUTES b
                                        ON a.zadditionalattributes=b.Z_PK 
                                        where a.Z_PK IN(select Z_14ASSETS FROM Z_8ASSETS WHERE Z_8ALBUMS=@albumKey)
                                        AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED";
                }
                // Shared by both sub-branches. The camera-roll text was already formatted and has
                // no placeholders left, so this call returns it unchanged.
                sql = string.Format(sql, field);
            }
            else if (currentVersion.Major == 7)
            {
                if (photoAlbum.AlbumType == AlbumTypeEnum.CameraRoll)
                {
                    // Version 7 adds pick type, kind subtype, creator bundle ID and the optional
                    // ZIMPORTEDBY. The camera-roll list also carries b.ZDURATION, which the list
                    // for other albums below leaves out.
                    field = @"a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE,
                                        b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,a.ZKINDSUBTYPE,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,b.ZDURATION,b.ZCREATORBUNDLEID" + importedByColumn + "" + avalancheUuidColumn + "";
                    sql = @"SELECT  {0}
                                            FROM ZGENERICASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK WHERE ZSAVEDASSETTYPE in ({1}) order by ZDATECREATED ";
                    sql = string.Format(sql, field, photoType);
                }
                else
                {
                    field = @"a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE,
                                        b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,a.ZKINDSUBTYPE,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,b.ZCREATORBUNDLEID" + importedByColumn + "" + avalancheUuidColumn + "";
                    // Version 7 album membership comes from the Z_11ASSETS join table.
                    sql = @"select {0}
                                        FROM ZGENERICASSET as a 
                                        left join ZADDITIONALASSETATTRIBUTES b
                                        ON a.zadditionalattributes=b.Z_PK
                                        where a.Z_PK IN(select Z_17ASSETS FROM Z_11ASSETS WHERE Z_11ALBUMS=@albumKey) 
                                        AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED";
                }
                sql = string.Format(sql, field);
            }
            else if (currentVersion.Major == 8)
            {
                // Compared with the device's own version string from _ipod.DeviceInfo.Version, not
                // with currentVersion. Version treats a missing component as lower, so "8.2" sorts
                // below "8.2.0" and keeps the Z_16ASSETS table. Only versions such as 8.2.1 or 8.3
                // switch to Z_17ASSETS.
                Version lastZ16Version = new Version("8.2.0");
                // The Version constructor throws on a string it cannot parse. This line runs for
                // every version-8 album and sits outside the later try block, so such an exception
                // leaves the method.
                Version device = new Version(_ipod.DeviceInfo.Version);
                string Album = "";
                if (photoAlbum.AlbumType == AlbumTypeEnum.CameraRoll)
                {
                    // From version 8 the column lists carry trash, hidden and favorite state plus
                    // cloud columns. The camera-roll WHERE clause drops trashed rows. Hidden rows
                    // stay only when their ZAVALANCHEPICKTYPE is in the listed set, while visible
                    // rows stay whatever their pick type.
                    field = @"a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZFAVORITE,a.ZDURATION,
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCLOUDMASTER,b.ZCREATORBUNDLEID" + importedByColumn + "";
                    sql = @"SELECT  {0}
                                            FROM ZGENERICASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK WHERE ZSAVEDASSETTYPE in ({1}) AND ZTRASHEDSTATE=0 AND ( ZAVALANCHEPICKTYPE in(52,16) or ZHIDDEN = 0 ) order by ZDATECREATED ";
                    sql = string.Format(sql, field, photoType);
                }
                else
                {
                    // Decides which join table and member column the subquery reads, based on the
                    // version comparison described above.
                    if (device > lastZ16Version)
                    {
                        Album = "select Z_24ASSETS FROM Z_17ASSETS WHERE Z_17ALBUMS=@albumKey";
                    }
                    else
                    {
                        Album = "select Z_23ASSETS FROM Z_16ASSETS WHERE Z_16ALBUMS=@albumKey";
                    }
                    field = @"a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZFAVORITE,a.ZDURATION,
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCLOUDMASTER,b.ZCREATORBUNDLEID" + importedByColumn + "";
                    // The two ZTRASHEDSTATE conditions together keep only rows where it equals 0.
                    // Hidden assets and rows with pick type 16 are also dropped, and the directory
                    // and file-name checks still apply.
                    sql = @"select {0} FROM ZGENERICASSET as a 
                                        left join ZADDITIONALASSETATTRIBUTES b
                                        ON a.zadditionalattributes=b.Z_PK
                                        where ZTRASHEDSTATE!=1 AND a.Z_PK IN ({1}) 
                                        AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND a.ZAVALANCHEPICKTYPE!=16 AND ZTRASHEDSTATE=0 AND ( ZHIDDEN = 0 ) order by ZDATECREATED";
                    // The whole subquery text, including its @albumKey, goes into {1}. This is why
                    // the parameter is bound later by searching the final text rather than per
                    // branch.
                    sql = string.Format(sql, field, Album);
                }
            }
            else if (currentVersion.Major == 9)
            {
                // Chooses where the master reference comes from. With CheckCloudMaster true the
                // list ends with a.ZMASTER, otherwise with b.ZCLOUDMASTER. The result column's
                // name differs between the two, so anything reading the row by name sees only the
                // chosen one.
                string masterKey = "";
                if (CheckCloudMaster())
                {
                    masterKey = "a.ZMASTER";
                }
                else
                {
                    masterKey = "b.ZCLOUDMASTER";
                }

                string Album = "";
                if (photoAlbum.AlbumType == AlbumTypeEnum.CameraRoll)
                {
                    // From version 9 each list ends with importedByColumn, masterKey and
                    // a.<DBZHASADJUSTMENTS>. Because importedByColumn carries its own leading
                    // comma, the list stays valid when it is empty. For example, without
                    // ZIMPORTEDBY and with CheckCloudMaster true, the tail reads
                    // "b.ZCREATORBUNDLEID,a.ZMASTER,a." followed by the constant's value.
                    field = @"a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZFAVORITE,
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZCREATORBUNDLEID" + importedByColumn + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    sql = @"SELECT  {0}
                                            FROM ZGENERICASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK WHERE ZSAVEDASSETTYPE in ({1}) AND ZTRASHEDSTATE=0 AND ( ZAVALANCHEPICKTYPE in(52,16) or ZHIDDEN = 0 ) order by ZDATECREATED ";
                    sql = string.Format(sql, field, photoType);
                }
                else
                {
                    // Z_15ASSETS is probed first. When it is missing, the Z_16ASSETS form is used
                    // without checking that this table exists.
                    if (CheckTableNameisExist("Z_15ASSETS"))
                    {
                        Album = "select Z_22ASSETS FROM Z_15ASSETS WHERE Z_15ALBUMS=@albumKey";
                    }
                    else
                    {
                        Album = "select Z_23ASSETS FROM Z_16ASSETS WHERE Z_16ALBUMS=@albumKey";
                    }
                    field = @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZFAVORITE,
                                b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZCREATORBUNDLEID" + importedByColumn + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    // Same filters as version 8: not trashed, not hidden, pick type other than 16,
                    // and a directory and file name present.
                    sql = @"select {0}
                                FROM ZGENERICASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK
                                            where ZTRASHEDSTATE!=1 AND a.Z_PK IN ({1}) 
                                            AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND a.ZAVALANCHEPICKTYPE!=16 AND ZTRASHEDSTATE=0 AND ( ZHIDDEN = 0 ) order by ZDATECREATED";
                    sql = string.Format(sql, field, Album);
                }
            }
            else if (currentVersion.Major == 10)
            {
                string Album = "";
                string masterKey = "";
                // Versions 10, 11 to 13, 14 and 15+ each repeat the master-column choice. A change
                // to it has to be made in every one of these branches.
                if (CheckCloudMaster())
                {
                    masterKey = "a.ZMASTER";
                }
                else
                {
                    masterKey = "b.ZCLOUDMASTER";
                }
                if (photoAlbum.AlbumType == AlbumTypeEnum.CameraRoll)
                {
                    // The camera-roll list and the list for other albums in version 10 select the
                    // same columns.
                    field = @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZFAVORITE,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZCREATORBUNDLEID" + importedByColumn + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    sql = @"SELECT  {0}
                                            FROM ZGENERICASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK WHERE ZSAVEDASSETTYPE in ({1}) AND ZTRASHEDSTATE=0 AND ( ZAVALANCHEPICKTYPE in(52,16) or ZHIDDEN = 0 ) order by ZDATECREATED ";
                    sql = string.Format(sql, field, photoType);
                }
                else
                {
                    // Probes join tables in a fixed order, and the first one found wins. Each
                    // table pairs with its own member column; for example, finding Z_20ASSETS
                    // gives "select Z_27ASSETS FROM Z_20ASSETS WHERE Z_20ALBUMS=@albumKey". When
                    // none of these tables exists, Album stays empty, {1} becomes an empty IN
                    // list, and the text holds no @albumKey to bind.
                    if (CheckTableNameisExist("Z_18ASSETS"))
                    {
                        Album = "select Z_25ASSETS FROM Z_18ASSETS WHERE Z_18ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_19ASSETS"))
                    {
                        Album = "select Z_26ASSETS FROM Z_19ASSETS WHERE Z_19ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_20ASSETS"))
                    {
                        Album = "select Z_27ASSETS FROM Z_20ASSETS WHERE Z_20ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_23ASSETS"))
                    {
                        Album = "select Z_30ASSETS FROM Z_23ASSETS WHERE Z_23ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_25ASSETS"))
                    {
                        Album = "select Z_33ASSETS FROM Z_25ASSETS WHERE Z_25ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_26ASSETS"))
                    {
                        Album = "select Z_34ASSETS FROM Z_26ASSETS WHERE Z_26ALBUMS=@albumKey";
                    }

                    field = @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZFAVORITE,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZCREATORBUNDLEID" + importedByColumn + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    sql = @"select {0}
                                            FROM ZGENERICASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK
                                            where ZTRASHEDSTATE!=1 AND a.Z_PK IN ({1}) 
                                            AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND a.ZAVALANCHEPICKTYPE!=16 AND ZTRASHEDSTATE=0  AND ( ZHIDDEN = 0 ) order by ZDATECREATED";
                    sql = string.Format(sql, field, Album);
                }
            }
            else if (currentVersion.Major >= 11 && currentVersion.Major < 14)
            {
                string Album = "";
                string masterKey = "";
                if (CheckCloudMaster())
                {
                    masterKey = "a.ZMASTER";
                }
                else
                {
                    masterKey = "b.ZCLOUDMASTER";
                }
                if (photoAlbum.AlbumType == AlbumTypeEnum.CameraRoll)
                {
                    // Adds depth state, playback style and location columns. The camera-roll list
                    // here has a.ZDEPTHSTATES and a.ZFAVORITE, which the list for other albums in
                    // this branch does not select.
                    field = @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZDEPTHSTATES,a.ZPLAYBACKSTYLE,a.ZFAVORITE,a.ZLONGITUDE,a.ZLATITUDE,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZCREATORBUNDLEID" + importedByColumn + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    sql = @"SELECT  {0}
                                            FROM ZGENERICASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK WHERE ZSAVEDASSETTYPE in ({1}) AND ZTRASHEDSTATE=0 AND ( ZAVALANCHEPICKTYPE in(52,16) or ZHIDDEN = 0 ) ORDER BY ZDATECREATED ";
                    sql = string.Format(sql, field, photoType);
                }
                else
                {
                    if (CheckTableNameisExist("Z_18ASSETS"))
                    {
                        Album = "select Z_25ASSETS FROM Z_18ASSETS WHERE Z_18ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_19ASSETS"))
                    {
                        Album = "select Z_26ASSETS FROM Z_19ASSETS WHERE Z_19ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_20ASSETS"))
                    {
                        Album = "select Z_27ASSETS FROM Z_20ASSETS WHERE Z_20ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_23ASSETS"))
                    {
                        Album = "select Z_30ASSETS FROM Z_23ASSETS WHERE Z_23ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_25ASSETS"))
                    {
                        Album = "select Z_33ASSETS FROM Z_25ASSETS WHERE Z_25ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_26ASSETS"))
                    {
                        Album = "select Z_34ASSETS FROM Z_26ASSETS WHERE Z_26ALBUMS=@albumKey";
                    }

                    field = @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZPLAYBACKSTYLE,a.ZLONGITUDE,a.ZLATITUDE,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZCREATORBUNDLEID" + importedByColumn + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    // Unlike earlier versions, a row with pick type 16 is kept when its
                    // ZSAVEDASSETTYPE is 256. The other filters are unchanged.
                    sql = @"select {0}
                                            FROM ZGENERICASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK
                                            where ZTRASHEDSTATE!=1 AND a.Z_PK IN ({1}) 
                                            AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND (a.ZAVALANCHEPICKTYPE!=16 or a.ZSAVEDASSETTYPE = 256)AND ZTRASHEDSTATE=0 AND ( ZHIDDEN = 0 ) order by ZDATECREATED";
                    sql = string.Format(sql, field, Album);
                }
            }
            else if (currentVersion.Major == 14)
            {
                // Major 14 is the first branch to read ZASSET. It also chooses the depth column by
                // probing the asset table.
                string Album = "";
                string zdepthtype;
                string masterKey;
                if (CheckCloudMaster())
                {
                    masterKey = "a.ZMASTER";
                }
                else
                {
                    masterKey = "b.ZCLOUDMASTER";
                }

                // zdepthtype carries its own leading comma and names whichever depth column
                // AssetTable has: ZDEPTHSTATES when present, otherwise ZDEPTHTYPE. The Portrait
                // query further down makes the same choice.
                if (CheckTableFieldIsExist(AssetTable, "ZDEPTHSTATES"))
                {
                    zdepthtype = ",a.ZDEPTHSTATES";
                }
                else
                {
                    zdepthtype = ",a.ZDEPTHTYPE";
                }

                if (photoAlbum.AlbumType == AlbumTypeEnum.CameraRoll)
                {
                    // Adds a.ZUNIFORMTYPEIDENTIFIER and ZPACKEDBADGEATTRIBUTES, the two columns
                    // the RAW filter further down tests.
                    field = @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZPLAYBACKSTYLE,a.ZFAVORITE,a.ZLONGITUDE,a.ZLATITUDE,a.ZUNIFORMTYPEIDENTIFIER,ZPACKEDBADGEATTRIBUTES,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZCREATORBUNDLEID" + importedByColumn + "" + zdepthtype + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    sql = @"SELECT  {0}
                                            FROM ZASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK WHERE ZSAVEDASSETTYPE in ({1}) AND ZTRASHEDSTATE=0 AND ( ZAVALANCHEPICKTYPE in(52,16) or ZHIDDEN = 0 ) ORDER BY ZDATECREATED ";
                    sql = string.Format(sql, field, photoType);
                }
                else
                {
                    // Same join-table probe as the version 10 to 13 branches, tried in the same
                    // order.
                    if (CheckTableNameisExist("Z_18ASSETS"))
                    {
                        Album = "select Z_25ASSETS FROM Z_18ASSETS WHERE Z_18ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_19ASSETS"))
                    {
                        Album = "select Z_26ASSETS FROM Z_19ASSETS WHERE Z_19ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_20ASSETS"))
                    {
                        Album = "select Z_27ASSETS FROM Z_20ASSETS WHERE Z_20ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_23ASSETS"))
                    {
                        Album = "select Z_30ASSETS FROM Z_23ASSETS WHERE Z_23ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_25ASSETS"))
                    {
                        Album = "select Z_33ASSETS FROM Z_25ASSETS WHERE Z_25ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_26ASSETS"))
                    {
                        Album = "select Z_3ASSETS FROM Z_26ASSETS WHERE Z_26ALBUMS=@albumKey";
                    }

                    field = @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZPLAYBACKSTYLE,a.ZLONGITUDE,a.ZLATITUDE,a.ZUNIFORMTYPEIDENTIFIER,a.ZPACKEDBADGEATTRIBUTES,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZCREATORBUNDLEID" + importedByColumn + "" + zdepthtype + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    sql = @"select {0}
                                            FROM ZASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK
                                            where ZTRASHEDSTATE!=1 AND a.Z_PK IN ({1}) 
                                            AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND (a.ZAVALANCHEPICKTYPE!=16 or a.ZSAVEDASSETTYPE = 256)AND ZTRASHEDSTATE=0 AND ( ZHIDDEN = 0 ) order by ZDATECREATED";
                    sql = string.Format(sql, field, Album);
                }
            }
            else if (currentVersion.Major >= 15)
            {
                // Stays empty until a join-table probe or the fallback below assigns it.
                // Camera-roll queries never use it.
                string Album = "";
                string zdepthtype;
                string masterKey = "";
                if (CheckCloudMaster())
                {
                    masterKey = "a.ZMASTER";
                }
                else
                {
                    masterKey = "b.ZCLOUDMASTER";
                }
                // The same depth-column probe as in the version 14 branch.
                if (CheckTableFieldIsExist(AssetTable, "ZDEPTHSTATES"))
                {
                    zdepthtype = ",a.ZDEPTHSTATES";
                }
                else
                {
                    zdepthtype = ",a.ZDEPTHTYPE";
                }
                if (photoAlbum.AlbumType == AlbumTypeEnum.CameraRoll)
                {
                    // 16 and above also select a.ZLIBRARYSCOPESHARESTATE. Both the 15 and the 16+
                    // lists alias b.ZIMPORTEDBYBUNDLEIDENTIFIER AS ZCREATORBUNDLEID, so a reader
                    // that looks the value up as ZCREATORBUNDLEID finds it under the same name as
                    // in older lists.
                    if (currentVersion.Major >= 16)
                    {
                        field =
                            @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZPLAYBACKSTYLE,a.ZFAVORITE,a.ZLONGITUDE,a.ZLATITUDE,a.ZUNIFORMTYPEIDENTIFIER,ZPACKEDBADGEATTRIBUTES,a.ZLIBRARYSCOPESHARESTATE,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZIMPORTEDBYBUNDLEIDENTIFIER AS ZCREATORBUNDLEID" +
                            importedByColumn + "" + zdepthtype + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    }
                    else
                    {
                        field =
                            @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZPLAYBACKSTYLE,a.ZFAVORITE,a.ZLONGITUDE,a.ZLATITUDE,a.ZUNIFORMTYPEIDENTIFIER,ZPACKEDBADGEATTRIBUTES,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZIMPORTEDBYBUNDLEIDENTIFIER AS ZCREATORBUNDLEID" +
                            importedByColumn + "" + zdepthtype + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    }

                    // ZSPATIALTYPE is appended only on 18 and above and only when ZASSET has the
                    // column. It comes after the adjustments column, so it is the last column in
                    // the result.
                    if (currentVersion.Major >= 18)
                    {
                        if (CheckFieldExixts(_photoConnection, "ZASSET", "ZSPATIALTYPE"))
                        {
                            field =
                                field + ",a.ZSPATIALTYPE";
                        }

                    }

                    // The query text is built only after field is final, because the Format below
                    // copies field in at that moment.
                    sql =
                        @"SELECT  {0}
                                            FROM ZASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK WHERE ZSAVEDASSETTYPE in ({1}) AND ZTRASHEDSTATE=0 AND ( ZAVALANCHEPICKTYPE in(52,16) or ZHIDDEN = 0 ) ORDER BY ZDATECREATED ";
                    sql = string.Format(sql, field, photoType);
                }
                else
                {
                    if (CheckTableNameisExist("Z_18ASSETS"))
                    {
                        Album = "select Z_25ASSETS FROM Z_18ASSETS WHERE Z_18ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_19ASSETS"))
                    {
                        Album = "select Z_26ASSETS FROM Z_19ASSETS WHERE Z_19ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_20ASSETS"))
                    {
                        Album = "select Z_27ASSETS FROM Z_20ASSETS WHERE Z_20ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_23ASSETS"))
                    {
                        Album = "select Z_30ASSETS FROM Z_23ASSETS WHERE Z_23ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_25ASSETS"))
                    {
                        Album = "select Z_33ASSETS FROM Z_25ASSETS WHERE Z_25ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_26ASSETS"))
                    {
                        Album = "select Z_3ASSETS FROM Z_26ASSETS WHERE Z_26ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_27ASSETS"))
                    {
                        Album = "select Z_3ASSETS FROM Z_27ASSETS WHERE Z_27ALBUMS=@albumKey";
                    }
                    else if (CheckTableNameisExist("Z_28ASSETS"))
                    {
                        Album = "select Z_3ASSETS FROM Z_28ASSETS WHERE Z_28ALBUMS=@albumKey";
                    }
                    else
                    {
                        // When none of the named tables exists, the subquery text comes from
                        // Match_Z_ASSETS_TableQueryString, which is called with a null second
                        // argument. Whether the result contains @albumKey decides whether the
                        // parameter is bound later.
                        Album = Match_Z_ASSETS_TableQueryString(_photoConnection, null);
                    }

                    if (currentVersion.Major >= 16)
                    {
                        // For albums other than the camera roll, 16 and above also select the
                        // share state and both duplicate-matching album columns. The Duplicate
                        // filter further down tests those two columns.
                        field =
                            @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZPLAYBACKSTYLE,a.ZLONGITUDE,a.ZLATITUDE,a.ZUNIFORMTYPEIDENTIFIER,a.ZPACKEDBADGEATTRIBUTES,a.ZLIBRARYSCOPESHARESTATE,a.ZDUPLICATEMETADATAMATCHINGALBUM,a.ZDUPLICATEPERCEPTUALMATCHINGALBUM,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZIMPORTEDBYBUNDLEIDENTIFIER AS ZCREATORBUNDLEID" +
                            importedByColumn + "" + zdepthtype + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    }
                    else
                    {
                        field =
                            @" a.Z_PK,a.ZDATECREATED,a.ZKIND,a.ZMODIFICATIONDATE,a.ZTRASHEDDATE,ZFILENAME,ZUUID,ZDIRECTORY,ZSAVEDASSETTYPE,a.ZAVALANCHEPICKTYPE, a.ZDURATION,a.ZTRASHEDSTATE,a.ZHIDDEN,a.ZPLAYBACKSTYLE,a.ZLONGITUDE,a.ZLATITUDE,a.ZUNIFORMTYPEIDENTIFIER,a.ZPACKEDBADGEATTRIBUTES,
                                            b.ZORIGINALFILESIZE,b.ZORIGINALHEIGHT,b.ZORIGINALWIDTH,b.ZORIGINALFILENAME,a.ZKINDSUBTYPE,ZAVALANCHEUUID,a.ZCLOUDLOCALSTATE,b.ZCAMERACAPTUREDEVICE,b.ZIMPORTEDBYBUNDLEIDENTIFIER AS ZCREATORBUNDLEID" +
                            importedByColumn + "" + zdepthtype + "," + masterKey + "," + "a." + DBZHASADJUSTMENTS;
                    }

                    if (currentVersion.Major >= 18)
                    {
                        if (CheckFieldExixts(_photoConnection, "ZASSET", "ZSPATIALTYPE"))
                        {
                            field =
                                field + ",a.ZSPATIALTYPE";
                        }

                    }
                    sql =
                        @"select {0}
                                            FROM ZASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK
                                            where ZTRASHEDSTATE!=1 AND a.Z_PK IN ({1}) 
                                            AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND (a.ZAVALANCHEPICKTYPE!=16 or a.ZSAVEDASSETTYPE = 256)AND ZTRASHEDSTATE=0 AND ( ZHIDDEN = 0 ) order by ZDATECREATED";
                    // On 26 and above, shared albums are matched directly through
                    // a.ZCOLLECTIONSHARE=@albumKey instead of the join-table subquery. That text
                    // has no {1}, and string.Format ignores the extra Album argument.
                    if (currentVersion.Major >= 26)
                    {
                        if (photoAlbum.AlbumType == AlbumTypeEnum.PhotoShare)
                        {
                            sql =
                                        @"select {0}
                                            FROM ZASSET as a 
                                            left join ZADDITIONALASSETATTRIBUTES b
                                            ON a.zadditionalattributes=b.Z_PK
                                            where ZTRASHEDSTATE!=1 AND a.ZCOLLECTIONSHARE=@albumKey
                                            AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND (a.ZAVALANCHEPICKTYPE!=16 or a.ZSAVEDASSETTYPE = 256)AND ZTRASHEDSTATE=0 AND ( ZHIDDEN = 0 ) order by ZDATECREATED";
                        }
                    }
                    // Fills {0} with field and {1} with the subquery, or ignores the subquery for
                    // the shared-album form.
                    sql = string.Format(sql, field, Album);
                }
            }
            // Positive keys of albums other than PhotoLibrary use the album query built above.
            // Some inputs match neither branch and return null: a key of 0 with an AlbumKind other
            // than 1552, or a PhotoLibrary album with a positive key and another AlbumKind.
            if (photoAlbum.Key > 0 && photoAlbum.AlbumType != AlbumTypeEnum.PhotoLibrary)
            {
                // Version("4.0") has no build part, so 5.1 passes. A version such as 4.3 also
                // passes, but no branch above built text for it, so the empty-sql check below
                // leaves command null. Only versions at or below 4.0 reach the log line.
                if (currentVersion > new Version("4.0"))
                {
                    // Exceptions thrown while creating the command or adding its parameter are
                    // caught here.
                    try
                    {
                        // Empty text means no version branch applied. The command stays null
                        // instead of being built over an empty query.
                        if (!string.IsNullOrEmpty(sql))
                        {
                            command = new SQLiteCommand(sql, _photoConnection);
                            // Records the camera-roll key in the shared _cameraBurstKey field. It
                            // is set only when a command was actually created for a camera-roll
                            // album.
                            if (photoAlbum.AlbumType == AlbumTypeEnum.CameraRoll)
                            {
                                _cameraBurstKey = photoAlbum.Key;
                            }
                            // Only join-table and shared-album queries reference @albumKey.
                            // Camera-roll queries have no such placeholder, so no parameter is
                            // added for them.
                            if (sql.Contains("@albumKey"))
                            {
                                command.Parameters.AddWithValue("albumKey", photoAlbum.Key);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged with their message, and the method continues to
                        // return command, which is null if construction failed.
                        Log.WriteInfo("Read PhotoAlbum Exception:" + ex.Message);
                    }
                }
                else
                {
                    Log.WriteInfo("Cannot Read <5.0 ios Device!");
                }
            }
            else if (photoAlbum.Key < 0 || photoAlbum.AlbumKind == 1552)
            {
                if (photoAlbum.AlbumType == AlbumTypeEnum.PhotoLibrary)
                {
                    // The library view keeps every asset with saved type 256 that is neither
                    // trashed nor hidden.
                    sql = @"select  {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where a.ZSAVEDASSETTYPE=256 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                    sql = string.Format(sql, field);

                }
                else if (photoAlbum.AlbumType == AlbumTypeEnum.CustomerAlbum)
                {
                    // Discards the version-chain query for every customer type except PhotoBursts.
                    // If a type's version check fails below, sql stays empty and no command is
                    // built. PhotoBursts keeps the version-chain query unless its own branch
                    // replaces it.
                    if (photoAlbum.CustomerType != CustomerTypeEnum.PhotoBursts)
                    {
                        sql = "";
                    }
                    if (photoAlbum.CustomerType == CustomerTypeEnum.PhotoVideo)
                    {
                        // Videos are ZKIND 1 with a saved type other than 4, excluding trashed and
                        // hidden assets. The two version checks below assign this same text again.
                        sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL and zsavedassettype!=4 and ZFILENAME IS NOT NULL AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                        if (currentVersion >= new Version("9.0.0"))
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL and zsavedassettype!=4 and ZFILENAME IS NOT NULL AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                        }
                        else if (currentVersion >= new Version("8.0.0"))
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL and zsavedassettype!=4 and ZFILENAME IS NOT NULL AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                        }
                        // A format with no placeholders left returns the text unchanged, and an
                        // empty string formats to an empty string.
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Panoramas)
                    {
                        // Panoramas are rows with ZKINDSUBTYPE=1. The version-7 form has no trash
                        // or hidden filter. For 8.x, the check uses the parsed _iosVersion rather
                        // than currentVersion.
                        if (currentVersion.Major == 7)
                        {
                            sql = @"select {0} FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKINDSUBTYPE=1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL order by ZDATECREATED";
                        }
                        else if (currentVersion >= new Version("9.0.0"))
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKINDSUBTYPE=1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND ZTRASHEDSTATE=0 and ZHIDDEN=0 order by ZDATECREATED";
                        }
                        else if (new Version(_iosVersion) >= new Version("8.0.0"))
                        {
                            // Reached only for versions below 9 whose major is not 7 and whose
                            // _iosVersion is at least 8.0.0. Any other version leaves sql empty.
                            sql = @"select {0} FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKINDSUBTYPE=1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND ZTRASHEDSTATE=0 and ZHIDDEN=0 order by ZDATECREATED";

                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.PhotoTimeLapse)
                    {
                        // Time-lapse rows are ZKIND 1 with ZKINDSUBTYPE=102. On 9 and above the
                        // query is built only when CheckCloudMaster returns true, otherwise no
                        // command results. The 8.x form reads ZGENERICASSET without trash or
                        // hidden filters.
                        if (currentVersion >= new Version("9.0.0"))
                        {
                            if (CheckCloudMaster())
                            {
                                sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND ZKINDSUBTYPE=102 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                            }
                        }
                        else if (currentVersion.Major > 7 && string.IsNullOrEmpty(sql))
                        {
                            sql = @"select {0} FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and ZKINDSUBTYPE=102 order by ZDATECREATED";
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.SlowMovie)
                    {
                        // Slow-motion rows are ZKIND 1 with ZKINDSUBTYPE=101. This uses the same
                        // version and CheckCloudMaster gating as the time-lapse case.
                        if (currentVersion >= new Version("9.0.0"))
                        {
                            if (CheckCloudMaster())
                            {
                                sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and ZKINDSUBTYPE=101 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                            }

                        }
                        else if (currentVersion.Major > 7 && string.IsNullOrEmpty(sql))
                        {
                            sql = @"select {0} FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and ZKINDSUBTYPE=101 order by ZDATECREATED";
                        }

                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Slofie)
                    {
                        // On 9 and above this adds b.ZCAMERACAPTUREDEVICE = 1 to the slow-motion
                        // filter. On 8.x the text is the same as the slow-motion query, so both
                        // types return the same rows there.
                        if (currentVersion >= new Version("9.0.0"))
                        {
                            if (CheckCloudMaster())
                            {
                                sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL AND b.ZCAMERACAPTUREDEVICE = 1 AND ZFILENAME IS NOT NULL and ZKINDSUBTYPE=101 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                            }

                        }
                        else if (currentVersion.Major > 7 && string.IsNullOrEmpty(sql))
                        {
                            sql = @"select {0} FROM ZGENERICASSET as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZKIND = 1 AND ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and ZKINDSUBTYPE=101 order by ZDATECREATED";
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.LivePhoto)
                    {
                        // Live photos are ZKINDSUBTYPE=2 with saved type other than 4, and only
                        // from 9.0.0. Older versions leave sql empty.
                        if (currentVersion >= new Version("9.0.0"))
                        {

                            if (CheckTableNameisExist("ZSIDECARFILE"))
                            {
                                // ZFILENAME is qualified with c, the sidecar file name, in the
                                // condition and with a, the asset's file name, in the column list,
                                // because both tables may carry a column of that name.
                                sql = @"select {0} FROM " + AssetTable + @" as a, ZADDITIONALASSETATTRIBUTES b,ZSIDECARFILE as c
                               ON a.zadditionalattributes=b.Z_PK
                                    WHERE  a.Z_PK=c.ZASSET AND a.zadditionalattributes=b.Z_PK and ZDIRECTORY IS NOT NULL AND c.ZFILENAME IS NOT NULL and a.ZKINDSUBTYPE=2 and a.ZSAVEDASSETTYPE!=4 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                                // Must run before the Format below, which copies field into the
                                // text. It rewrites only the ",ZFILENAME," entry, the one
                                // unqualified file-name column in each list.
                                field = field.Replace(",ZFILENAME,", ",a.ZFILENAME,");
                            }
                            else
                            {
                                // Without a sidecar table, there is no file-name condition and the
                                // column list is left as it is.
                                sql = @"select {0} FROM " + AssetTable + @" as a, ZADDITIONALASSETATTRIBUTES b
                               ON a.zadditionalattributes=b.Z_PK
                                    WHERE a.zadditionalattributes=b.Z_PK and ZDIRECTORY IS NOT NULL and a.ZKINDSUBTYPE=2 and a.ZSAVEDASSETTYPE!=4 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                            }

                        }
                        // For versions below 9 sql is still empty at this point, so the result is
                        // empty and no command is built.
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Screenshot)
                    {
                        // Screenshots are ZKINDSUBTYPE=10, from 9.3.0 on.
                        if (currentVersion >= new Version("9.3.0"))
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a, ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and ZKINDSUBTYPE=10 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Selfies)
                    {
                        // Selfies are matched on b.ZCAMERACAPTUREDEVICE = 1 alone, from 9.3.0 on.
                        if (currentVersion >= new Version("9.3.0"))
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a, ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and b.ZCAMERACAPTUREDEVICE = 1 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Location)
                    {
                        // Rows with any reverse-location data count, from 10.0.0 on.
                        if (currentVersion >= new Version("10.0.0"))
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a, ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and b.ZREVERSELOCATIONDATA not null AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                        }

                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Favorite)
                    {
                        // Favorites need only a major number of 8 or more.
                        if (currentVersion.Major >= 8)
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a, ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and a.zfavorite = 1 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                        }

                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.PhotoBursts && new Version(_iosVersion)> new Version("7.0.0"))
                    {
                        if (currentVersion.Major >= 8)
                        {
                            // Burst members are rows with a non-null ZAVALANCHEUUID. Trashed rows
                            // are dropped, but hidden rows are not filtered out.
                            sql = @"select {0} FROM " + AssetTable + @" as a, ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and a.ZAVALANCHEUUID is Not NULL AND ZTRASHEDSTATE=0 order by ZDATECREATED";
                        }

                        // When the major number is below 8, sql is still the already-formatted
                        // version-chain query, and formatting it again returns it unchanged.
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Portrait)
                    {
                        // Portrait rows are ZDEPTHSTATES=2 when that column exists, otherwise
                        // ZDEPTHTYPE=1, from 10.1.0 on.
                        if (currentVersion >= new Version("10.1.0"))
                        {
                            if (CheckTableFieldIsExist(AssetTable, "ZDEPTHSTATES"))
                            {
                                sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where  ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and a.ZDEPTHSTATES=2 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                            }
                            else
                            {
                                sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where  ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and a.ZDEPTHTYPE=1 AND ZTRASHEDSTATE=0 AND ZHIDDEN=0 order by ZDATECREATED";
                            }
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.RecentlyDeleted)
                    {
                        // Trashed rows are ordered by ZTRASHEDDATE instead of creation date. With
                        // the DESC suffix added below, the most recently trashed asset comes
                        // first.
                        if (currentVersion >= new Version("8.0.0") && CheckCloudMaster())
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where  ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and ZTRASHEDSTATE=1 order by ZTRASHEDDATE";
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Hidden)
                    {
                        // Hidden rows that are not trashed, from 8.0.0 on and only when
                        // CheckCloudMaster returns true.
                        if (currentVersion >= new Version("8.0.0") && CheckCloudMaster())
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where  ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL and ZTRASHEDSTATE=0 and ZHIDDEN=1 order by ZDATECREATED";
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Animated)
                    {
                        // Rows with playback style 2, from 11.0.0 on and only when
                        // CheckCloudMaster returns true.
                        if (currentVersion >= new Version("11.0.0") && CheckCloudMaster())
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where  ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND a.ZPLAYBACKSTYLE=2 and ZTRASHEDSTATE=0 and ZHIDDEN=0 order by ZDATECREATED";
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.RAW)
                    {
                        // A row counts as RAW when either its uniform type identifier is the Adobe
                        // RAW type or its packed badge attribute equals 6.
                        if (currentVersion >= new Version("14.3.0") && CheckCloudMaster())
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b
                                ON a.zadditionalattributes=b.Z_PK
                                where  ZDIRECTORY IS NOT NULL AND ZFILENAME IS NOT NULL AND ( a.ZUNIFORMTYPEIDENTIFIER = 'com.adobe.raw-image' Or a.ZPACKEDBADGEATTRIBUTES = 6)and ZTRASHEDSTATE=0 and ZHIDDEN=0 order by ZDATECREATED";
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.FamilyShare)
                    {
                        // Shared-library rows use saved types 3, 6 and 256, must be neither
                        // trashed nor hidden, and need a share state at or above the threshold.
                        if (currentVersion >= new Version("16.0.0") && CheckCloudMaster())
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b 
                                ON a.zadditionalattributes=b.Z_PK 
                                WHERE a.ZSAVEDASSETTYPE in (3,6,256) and ZTRASHEDSTATE!=1 AND a.ZHIDDEN == 0 AND ZLIBRARYSCOPESHARESTATE >= 8388608 order by ZDATECREATED";//2^23(0x800000)
                        }
                        sql = string.Format(sql, field);
                    }
                    else if (photoAlbum.CustomerType == CustomerTypeEnum.Duplicate)
                    {
                        // Duplicates exclude pick types 1 and 2 and need either duplicate-matching
                        // album column set. Those columns are selected only in the 16+ list for
                        // albums other than the camera roll.
                        if (currentVersion >= new Version("16.0.0") && CheckCloudMaster())
                        {
                            sql = @"select {0} FROM " + AssetTable + @" as a 
                                left join ZADDITIONALASSETATTRIBUTES b 
                                ON a.zadditionalattributes=b.Z_PK 
                                WHERE a.ZSAVEDASSETTYPE in (3,6,256) and ZTRASHEDSTATE!=1 AND a.ZHIDDEN == 0 AND a.ZAVALANCHEPICKTYPE!=2 AND a.ZAVALANCHEPICKTYPE!=1 AND (ZDUPLICATEMETADATAMATCHINGALBUM NOTNULL OR ZDUPLICATEPERCEPTUALMATCHINGALBUM NOTNULL)   order by ZDATECREATED";
                        }
                        sql = string.Format(sql, field);
                    }
                }
                // Common tail for this branch. For example, "... order by ZDATECREATED" becomes
                // "... order by ZDATECREATED DESC", so the newest asset comes first.
                if (!string.IsNullOrEmpty(sql))
                {
                    sql = sql + desc;
                    // Opens the connection only when it is Closed, so an already open connection
                    // is reused. The positive-key branch builds its command without this check.
                    if (_photoConnection.State == ConnectionState.Closed)
                    {
                        OpenConnection();
                    }
                    command = new SQLiteCommand(sql, _photoConnection);
                }
            }
            // The command is returned unexecuted. SQLiteCommand is IDisposable and is not disposed
            // here, so the caller runs it and owns its disposal.
            return command;
        }
    }
}
