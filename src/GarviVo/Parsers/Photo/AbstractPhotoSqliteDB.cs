/*
 * Reads a photo library SQLite file and turns its rows into a list of albums, each holding its
 * photos. Each call to GetPhotoAlbumList opens a fresh connection, runs the query supplied by the
 * subclass, and closes the connection before returning. The reader expects rows sorted by album
 * key, so consecutive rows with the same key are treated as one album. Each row is read by column
 * position, so the subclass query must return its columns in exactly the order read here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SQLite;


namespace GarviVo.Parsers.Photo
{
    public abstract class AbstractPhotoSqliteDB
    {
        /// <summary>
        /// Created by connectionDB and closed and disposed by closeDB, so it is only open during a
        /// GetPhotoAlbumList call.
        /// </summary>
        protected SQLiteConnection _photoLibraryConnection;
         protected String _photoLibraryFile = "";
         public AbstractPhotoSqliteDB (String dbPath) {
	        _photoLibraryFile = dbPath;
        }

         public List<PhotoAlbum> GetPhotoAlbumList() 
         {
            connectionDB();
	        List<PhotoAlbum> albumList = new List<PhotoAlbum>();
	        // Starts at -1 so the first row always differs and starts a new album.
	        int currentPicAlbum = -1;
            PhotoAlbum album = null;
   
            using(SQLiteCommand command = new SQLiteCommand(CreateAllAlbumSql(),_photoLibraryConnection))
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        // A new album starts whenever the key changes, which is why the query must
                        // be ordered by album key; rows for one key that were not adjacent would
                        // produce two separate albums.
                        if (currentPicAlbum != reader.GetInt32(0)) 
                        {
                            // The previous album is only stored when the next one begins; the last
                            // album is added after the loop.
                            if (album != null) {
                                albumList.Add(album);
                            }
                            album = new PhotoAlbum();
                            album.Key = reader.GetInt32(0);
                            if (!reader.IsDBNull(2)) 
                            {
                                album.Title = reader.GetString(2);
                            }
                            // Column 1 is the album kind: 1000 maps to CameraRoll, 1504 maps to
                            // All, and any other value maps to Others.
                            if (reader.GetInt32(1) == 1000) 
                            {
                                album.Type = PhotoAlbumType.CameraRoll;
                            } 
                            else if (reader.GetInt32(1) == 1504) 
                            {
                                album.Type = PhotoAlbumType.All;
                            } 
                            else 
                            {
                                album.Type = PhotoAlbumType.Others;
                            }
                            currentPicAlbum = album.Key;
                        }
                        // Column 11 is null when the album has no matching photo, so an album with
                        // no assets still appears in the list, with zero photos.
                        if (!reader.IsDBNull(11)) {
                            Photo photo = new Photo();
                            // Columns 3 to 15 hold the photo fields in the order the subclass
                            // query selects them.
                            photo.setType(reader.GetInt32(3));
                            photo.Title = reader.GetString(4);
                            photo.CaptureTime = reader.GetDouble(5);
                            photo.Width = reader.GetInt32(6);
                            photo.Height = reader.GetInt32(7);
                            photo.ThumbnailIndex=reader.GetInt32(8);
                            photo.setOrientation(reader.GetInt32(9));
                
                            photo.Directory = reader.GetString(10);
                            photo.Filename = reader.GetString(11);

                            photo.Duration = reader.GetDouble(12);
                            photo.RecordModDate = reader.GetDouble(13);
                            photo.FileSize = reader.GetInt64(14);
                            photo.IsZDB = reader.GetBoolean(15);

                            album.AddPhoto(photo);
                        }
                    }
                    // Adds the final album; if the query returns no rows, the method returns an
                    // empty list.
                    if(album != null)
                    {
                        albumList.Add(album);
                    }

                }
            }
            closeDB();
	        return albumList;
        }

        private void closeDB() 
        {
	        _photoLibraryConnection.Close();
	        _photoLibraryConnection.Dispose();
        }

        private void connectionDB() 
        {
            _photoLibraryConnection = new SQLiteConnection("Data Source="+_photoLibraryFile+";Version=3;");
            _photoLibraryConnection.Open();
        }
        /// <summary>
        /// Must return a query yielding 16 columns in the positions read above, ordered by album
        /// key.
        /// </summary>
        protected abstract String CreateAllAlbumSql();
    }
}
