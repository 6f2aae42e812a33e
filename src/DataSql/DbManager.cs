/*
 * Gives the rest of the program one static entry point for reading and writing project, library,
 * space, media, media type, hotspot, user, category, user state, quizz and quizz response rows
 * through a single shared MySqlHandler. Write methods check their arguments, turn the object into
 * a column list and a value list with GetColumns(false) and GetValues(false), build a
 * where-condition from an id where one is needed, and pass these to SaveData, UpdateData or
 * DeleteData. The handler's (text, error) reply is then turned into an ErrorDB value by a
 * CheckResponse overload. Read methods go through FindSqlClass, which splits each returned row on
 * '|' and fills a new instance through MotherSqlClass.Fill. The bool-returning methods return
 * false only when they reject their arguments before any request is sent; true means the request
 * was handed on, and the outcome arrives later through the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using MySql;

namespace DataSql {
    /// <summary>
    /// The only state here is the static handler below. Nothing in this class orders or tracks
    /// requests, so a caller that needs one write to finish before another must start the second
    /// one from the first one's callback.
    /// </summary>
    public static class DbManager {
        /// <summary>
        ///  Error Database Enumeration <br></br>
        /// - SQL_ERROR Error when SQL request <br></br>
        /// - INSTANTIATION_ERROR Failed to instanciation of an object <br></br>
        /// - NO_RESULT No result find in the database <br></br>
        /// - NO_ERROR Good
        /// </summary>
        public enum ErrorDB {
            /// <summary>
            /// Set when the handler reports an error; the reply text is logged before this value
            /// reaches the callback.
            /// </summary>
            SQL_ERROR,
            /// <summary>
            /// Set only by FindSqlClass, when filling an instance throws. The exception is logged,
            /// and the callback still receives the partly built object or list.
            /// </summary>
            INSTANTIATION_ERROR,
            /// <summary>
            /// Reads use this when the handler returns no rows. Writes routed through CheckResponse
            /// also report this value whenever the handler signals no error, so in insert, update
            /// and delete callbacks NO_RESULT is the success case.
            /// </summary>
            NO_RESULT,
            /// <summary>
            /// Reported only by the read paths, once every row has been filled, and by
            /// ExecMultiRequest.
            /// </summary>
            NO_ERROR,
        }

        /// <summary>
        /// Read once, when the static class is first initialized. Every method below sends its
        /// request through this one instance, so any state the handler keeps is shared by all
        /// callers.
        /// </summary>
        static private MySqlHandler mSqlHandler = MySqlHandler.Get;


        /// <summary>
        /// Inserts one project row. The callback gets the handler's reply text, paired with
        /// SQL_ERROR on failure or NO_RESULT when the handler reports no error.
        /// </summary>
        public static bool NewProject(Project newProject, Action<string, ErrorDB> callback) {
            // The callback is checked first because every later path reports through it. A null
            // callback would otherwise only throw inside CheckResponse when the reply arrives,
            // long after this call has returned true.
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            // A null project would throw inside GetValues. Rejecting it here logs the problem and
            // returns false, and no request is sent.
            if (newProject == null) {
                Debug.LogError("DbManager - we need set a new Project valid");
                return false;
            }

            // 1. Format attribute
            newProject.LastChanged = DateTime.Now;
            // LastChanged is stamped on the caller's own object before GetValues(false) builds the
            // values. The caller's instance therefore keeps the new time even if the insert later
            // fails.
            List<string> values = newProject.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(Project.GetColumns(false), values, "project", (string result, bool error) => {
                // Adapts the handler's (text, error) pair to the caller's callback. On error the
                // text is logged before SQL_ERROR is passed on.
                CheckResponse(result, error, callback);
            });
            // True here only means the insert was handed to the handler, not that it succeeded.
            return true;
        }

        /// <summary>
        /// Rewrites every column from GetColumns(false) on the row whose id equals
        /// currentProject.Id. The callback receives only the ErrorDB value; the reply text is
        /// dropped unless it was an error.
        /// </summary>
        public static bool UpdateProject(Project currentProject, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentProject == null) {
                Debug.LogError("DbManager - we need set a new currentProject valid");
                return false;
            }
            
            // 1. Format attribute
            currentProject.LastChanged = DateTime.Now;
            List<string> values = currentProject.GetValues(false);
            // The id is concatenated into the condition, e.g. Id 12 gives "project.id = 12". The
            // "project." prefix matches the table name passed to UpdateData.
            string condition = "project.id = " + currentProject.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(Project.GetColumns(false), values, "project", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Deletes by id alone, so only the callback needs checking. Any int is sent as it is, e.g.
        /// 0 gives "project.id = 0".
        /// </summary>
        public static bool DeleteProject(int idProject, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "project.id = " + idProject;

            // 2. Sql request
            mSqlHandler.DeleteData("project", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Inserts one library row. Unlike projects, spaces and hotspots, no LastChanged time is
        /// set, so the values are exactly what the caller's object holds.
        /// </summary>
        public static bool NewLibrary(Library newLibrary, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (newLibrary == null) {
                Debug.LogError("DbManager - we need set a new Library valid");
                return false;
            }

            // 1. Format attribute
            List<string> values = newLibrary.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(Library.GetColumns(false), values, "library", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// The callback takes a single Space, so this call resolves to the single-object
        /// FindSqlClass, which fills one instance from the rows matching the id.
        /// </summary>
        public static bool GetSpace(int id, Action<Space, ErrorDB> callback) {
            return FindSqlClass(callback, 
                Space.GetColumns(true), 
                new List<string> { "space" }, 
                "space.id = " + id);
        }
        
        /// <summary>
        /// Resolves to the list FindSqlClass, so each row whose id_Project matches becomes its own
        /// Space. When nothing matches, the callback gets a null list with NO_RESULT.
        /// </summary>
        public static bool GetSpaces(int idProject, Action<List<Space>, ErrorDB> callback) { 
            return FindSqlClass(callback, 
                Space.GetColumns(true), 
                new List<string> { "space" }, 
                "space.id_Project = " + idProject);
        }

        /// <summary>
        /// Passes no condition, so the list overload's default empty string is what reaches
        /// GetData.
        /// </summary>
        public static bool GetSpaces(Action<List<Space>, ErrorDB> callback) {
            return FindSqlClass(callback, 
                Space.GetColumns(true), 
                new List<string> { "space" });
        }

        /// <summary>
        /// Same insert path as NewProject, for the "space" table, including the LastChanged stamp.
        /// </summary>
        public static bool NewSpace(Space newSpace, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (newSpace == null) {
                Debug.LogError("DbManager - we need set a new Space valid");
                return false;
            }

            // 1. Format attribute
            newSpace.LastChanged = DateTime.Now;
            // Values are taken after the stamp, so the new LastChanged is what GetValues sees.
            List<string> values = newSpace.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(Space.GetColumns(false), values, "space", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Updates the row with currentSpace.Id after stamping LastChanged. NO_RESULT in the
        /// callback means the handler reported no error.
        /// </summary>
        public static bool UpdateSpace(Space currentSpace, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentSpace == null) {
                Debug.LogError("DbManager - we need set a new currentSpace valid");
                return false;
            }
            
            // 1. Format attribute
            currentSpace.LastChanged = DateTime.Now;
            List<string> values = currentSpace.GetValues(false);
            // For example, Id 9 gives "space.id = 9".
            string condition = "space.id = " + currentSpace.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(Space.GetColumns(false), values, "space", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Deletes the one space row with this id. Nothing here touches hotspots whose id_Space
        /// points at it.
        /// </summary>
        public static bool DeleteSpace(int idSpace, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "space.id = " + idSpace;

            // 2. Sql request
            mSqlHandler.DeleteData("space", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Single-object read of one media row by id.
        /// </summary>
        public static bool GetMedia(int idMedia, Action<Media, ErrorDB> callback) {
            return FindSqlClass(callback, 
                Media.GetColumns(true), 
                new List<string> { "media" }, 
                "media.id = " + idMedia);
        }
        
        /// <summary>
        /// The condition also matches rows with id_Library 1, which MySQL reads as OR in its
        /// default mode. For idLibrary 4 the text is "media.id_Library = 4 || media.id_Library =
        /// 1", so the list holds that library's media plus those of library 1.
        /// </summary>
        public static bool GetMedias(int idLibrary, Action<List<Media>, ErrorDB> callback) {
            return FindSqlClass(callback, 
                Media.GetColumns(true), 
                new List<string> { "media" }, 
                "media.id_Library = " + idLibrary + " || media.id_Library = 1");
        }
        /// <summary>
        /// Reads every media row, with no condition.
        /// </summary>
        public static bool GetMedias(Action<List<Media>, ErrorDB> callback) {
            return FindSqlClass(callback, 
                Media.GetColumns(true), 
                new List<string> { "media" });
        }

        /// <summary>
        /// Inserts several media in one SaveData call. The value lists of all items are appended,
        /// in order, into one flat list, while the column list stays that of a single Media; e.g.
        /// two media with n columns each give 2n values. An empty list is not rejected and sends an
        /// empty value list. A null item throws NullReferenceException before any request is made.
        /// </summary>
        public static bool NewMedia(List<Media> Medias, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (Medias == null) {
                Debug.LogError("DbManager - we need set a list of new Medias valid");
                return false;
            }
            

            // 1. Format attribute
            List<string> values = new List<string>();

            // Item order in the list sets the order of the value groups sent to SaveData.
            foreach (Media media in Medias)
            {
                values.AddRange(media.GetValues(false));
            }

            // 2. Sql request
            mSqlHandler.SaveData(Media.GetColumns(false), values, "media", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Single-item form of the media insert. Media get no LastChanged stamp in either form.
        /// </summary>
        public static bool NewMedia(Media newMedia, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (newMedia == null) {
                Debug.LogError("DbManager - we need set a new Media valid");
                return false;
            }

            // 1. Format attribute
            List<string> values = newMedia.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(Media.GetColumns(false), values, "media", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Updates the media row with currentMedia.Id using all GetColumns(false) columns. No time
        /// stamp is set.
        /// </summary>
        public static bool UpdateMedia(Media currentMedia, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentMedia == null) {
                Debug.LogError("DbManager - we need set a currentMedia valid");
                return false;
            }
            
            // 1. Format attribute
            List<string> values = currentMedia.GetValues(false);
            // For example, Id 30 gives "media.id = 30".
            string condition = "media.id = " + currentMedia.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(Media.GetColumns(false), values, "media", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Deletes one media row by id, in the "media" table.
        /// </summary>
        public static bool DeleteMedia(int idMedia, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "media.id = " + idMedia;

            // 2. Sql request
            mSqlHandler.DeleteData("media", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// The table is named "typemedia" rather than after the MediaType class. Every condition in
        /// this group uses that prefix.
        /// </summary>
        public static bool GetMediaType(int idMediaType, Action<MediaType, ErrorDB> callback) {
            return FindSqlClass(callback, 
                MediaType.GetColumns(true), 
                new List<string> { "typemedia" }, 
                "typemedia.id = " + idMediaType);
        }
        /// <summary>
        /// Reads every media type row, with no condition.
        /// </summary>
        public static bool GetMediaTypes(Action<List<MediaType>, ErrorDB> callback) {
            return FindSqlClass(callback, 
                MediaType.GetColumns(true), 
                new List<string> { "typemedia" });
        }

        /// <summary>
        /// Batch insert into "typemedia". Values from all items are flattened into one list, as in
        /// the media batch; a null item throws before anything is sent.
        /// </summary>
        public static bool NewMediaType(List<MediaType> MediaTypes, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (MediaTypes == null) {
                Debug.LogError("DbManager - we need set a list of new MediaTypes valid");
                return false;
            }
            

            // 1. Format attribute
            List<string> values = new List<string>();

            foreach (MediaType mediaType in MediaTypes)
            {
                values.AddRange(mediaType.GetValues(false));
            }

            // 2. Sql request
            mSqlHandler.SaveData(MediaType.GetColumns(false), values, "typemedia", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Single-item insert into "typemedia".
        /// </summary>
        public static bool NewMediaType(MediaType newMediaType, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (newMediaType == null) {
                Debug.LogError("DbManager - we need set a new MediaType valid");
                return false;
            }

            // 1. Format attribute
            List<string> values = newMediaType.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(MediaType.GetColumns(false), values, "typemedia", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Updates the typemedia row with currentMediaType.Id.
        /// </summary>
        public static bool UpdateMediaType(MediaType currentMediaType, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentMediaType == null) {
                Debug.LogError("DbManager - we need set a currentMediaType valid");
                return false;
            }
            
            // 1. Format attribute
            List<string> values = currentMediaType.GetValues(false);
            // For example, Id 2 gives "typemedia.id = 2".
            string condition = "typemedia.id = " + currentMediaType.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(MediaType.GetColumns(false), values, "typemedia", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Deletes one typemedia row. Media rows that refer to that type are left as they are by
        /// this call.
        /// </summary>
        public static bool DeleteMediaType(int idMediaType, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "typemedia.id = " + idMediaType;

            // 2. Sql request
            mSqlHandler.DeleteData("typemedia", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Single-object read of one hotspot by id.
        /// </summary>
        public static bool GetHotspot(int idHotspot, Action<Hotspot, ErrorDB> callback) {
            return FindSqlClass(callback, 
                Hotspot.GetColumns(true), 
                new List<string> { "hotspot" }, 
                "hotspot.id = " + idHotspot);
        }
        
        /// <summary>
        /// List read of every hotspot whose id_Space equals idSpace.
        /// </summary>
        public static bool GetHotspots(int idSpace, Action<List<Hotspot>, ErrorDB> callback) {
            return FindSqlClass(callback, 
                Hotspot.GetColumns(true), 
                new List<string> { "hotspot" }, 
                "hotspot.id_Space = " + idSpace);
        }
        /// <summary>
        /// Reads every hotspot row, with no condition.
        /// </summary>
        public static bool GetHotspots(Action<List<Hotspot>, ErrorDB> callback) {
            return FindSqlClass(callback, 
                Hotspot.GetColumns(true), 
                new List<string> { "hotspot" });
        }

        /// <summary>
        /// Batch insert into "hotspot". Unlike the other batch inserts, each hotspot is stamped
        /// with LastChanged before its values are taken.
        /// </summary>
        public static bool NewHotspot(List<Hotspot> Hotspots, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (Hotspots == null) {
                Debug.LogError("DbManager - we need set a list of new Hotspots valid");
                return false;
            }
            

            // 1. Format attribute
            List<string> values = new List<string>();

            foreach (Hotspot hotspot in Hotspots)
            {
                // DateTime.Now is read separately for each item, so items in one batch can carry
                // slightly different times.
                hotspot.LastChanged = DateTime.Now;
                values.AddRange(hotspot.GetValues(false));
            }

            // 2. Sql request
            mSqlHandler.SaveData(Hotspot.GetColumns(false), values, "hotspot", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Single-item hotspot insert; LastChanged is stamped before the values are built.
        /// </summary>
        public static bool NewHotspot(Hotspot newHotspot, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (newHotspot == null) {
                Debug.LogError("DbManager - we need set a new Hotspot valid");
                return false;
            }

            // 1. Format attribute
            newHotspot.LastChanged = DateTime.Now;
            // Built after the stamp, so the value list carries the new time.
            List<string> values = newHotspot.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(Hotspot.GetColumns(false), values, "hotspot", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Stamps LastChanged, then updates the row with currentHotspot.Id.
        /// </summary>
        public static bool UpdateHotspot(Hotspot currentHotspot, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentHotspot == null) {
                Debug.LogError("DbManager - we need set a currentHotspot valid");
                return false;
            }
            
            // 1. Format attribute
            currentHotspot.LastChanged = DateTime.Now;
            List<string> values = currentHotspot.GetValues(false);
            // For example, Id 41 gives "hotspot.id = 41".
            string condition = "hotspot.id = " + currentHotspot.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(Hotspot.GetColumns(false), values, "hotspot", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Deletes one hotspot row by id.
        /// </summary>
        public static bool DeleteHotspot(int idHotspot, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "hotspot.id = " + idHotspot;

            // 2. Sql request
            mSqlHandler.DeleteData("hotspot", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Single-object read from the "user" table by id.
        /// </summary>
        public static bool GetUser(int idUser, Action<User, ErrorDB> callback) {
            return FindSqlClass(callback, 
                User.GetColumns(true), 
                new List<string> { "user" }, 
                "user.id = " + idUser);
        }
        /// <summary>
        /// Reads every user row, with no condition.
        /// </summary>
        public static bool GetUsers(Action<List<User>, ErrorDB> callback) {
            return FindSqlClass(callback, 
                User.GetColumns(true), 
                new List<string> { "user" });
        }

        /// <summary>
        /// Batch insert into "user", with values flattened per item. Users get no time stamp.
        /// </summary>
        public static bool NewUser(List<User> Users, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (Users == null) {
                Debug.LogError("DbManager - we need set a list of new Users valid");
                return false;
            }
            

            // 1. Format attribute
            List<string> values = new List<string>();

            foreach (User user in Users)
            {
                values.AddRange(user.GetValues(false));
            }

            // 2. Sql request
            mSqlHandler.SaveData(User.GetColumns(false), values, "user", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Single-item insert into "user".
        /// </summary>
        public static bool NewUser(User newUser, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (newUser == null) {
                Debug.LogError("DbManager - we need set a new User valid");
                return false;
            }

            // 1. Format attribute
            List<string> values = newUser.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(User.GetColumns(false), values, "user", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Updates the user row with currentUser.Id using all GetColumns(false) columns.
        /// </summary>
        public static bool UpdateUser(User currentUser, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentUser == null) {
                Debug.LogError("DbManager - we need set a currentUser valid");
                return false;
            }
            
            // 1. Format attribute
            List<string> values = currentUser.GetValues(false);
            // For example, Id 6 gives "user.id = 6".
            string condition = "user.id = " + currentUser.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(User.GetColumns(false), values, "user", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Deletes one user row by id. Rows in userState or user_quizz_results are not touched
        /// here.
        /// </summary>
        public static bool DeleteUser(int idUser, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "user.id = " + idUser;

            // 2. Sql request
            mSqlHandler.DeleteData("user", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Inserts one category row. There are no category read methods in this class, only insert,
        /// update and delete.
        /// </summary>
        public static bool NewCategory(Category newCategory, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (newCategory == null) {
                Debug.LogError("DbManager - we need set a new Category valid");
                return false;
            }

            // 1. Format attribute
            List<string> values = newCategory.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(Category.GetColumns(false), values, "category", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Updates the category row with currentCategory.Id.
        /// </summary>
        public static bool UpdateCategory(Category currentCategory, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentCategory == null) {
                Debug.LogError("DbManager - we need set a currentCategory valid");
                return false;
            }
            
            // 1. Format attribute
            List<string> values = currentCategory.GetValues(false);
            // For example, Id 3 gives "category.id = 3".
            string condition = "category.id = " + currentCategory.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(Category.GetColumns(false), values, "category", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Deletes one category row by id.
        /// </summary>
        public static bool DeleteCategory(int idCategory, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "category.id = " + idCategory;

            // 2. Sql request
            mSqlHandler.DeleteData("category", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Inserts one row into the "userState" table. The table name is mixed-case, and the
        /// conditions below use the same spelling.
        /// </summary>
        public static bool NewUserState(UserState userState, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (userState == null) {
                Debug.LogError("DbManager - we need set a new User valid");
                return false;
            }
            

            // 1. Format attribute
            List<string> values = userState.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(UserState.GetColumns(false), values, "userState", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Updates the userState row with currentUserState.Id.
        /// </summary>
        public static bool UpdateUserState(UserState currentUserState, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentUserState == null) {
                Debug.LogError("DbManager - we need set a currentUser valid");
                return false;
            }
            
            // 1. Format attribute
            List<string> values = currentUserState.GetValues(false);
            // For example, Id 15 gives "userState.id = 15".
            string condition = "userState.id = " + currentUserState.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(UserState.GetColumns(false), values, "userState", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Deletes one userState row by id.
        /// </summary>
        public static bool DeleteUserState(int idUserState, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "userState.id = " + idUserState;

            // 2. Sql request
            mSqlHandler.DeleteData("userState", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Inserts one quizz row. Its responses are written separately through NewQuizzResponses.
        /// </summary>
        public static bool NewQuizz(Quizz newQuizz, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (newQuizz == null) {
                Debug.LogError("DbManager - we need set a new User valid");
                return false;
            }
            

            // 1. Format attribute
            List<string> values = newQuizz.GetValues(false);

            // 2. Sql request
            mSqlHandler.SaveData(Quizz.GetColumns(false), values, "quizz", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        /// <summary>
        /// Batch insert into "quizz_reponses", the table name used by every response method here.
        /// Values from all responses are flattened into one list.
        /// </summary>
        public static bool NewQuizzResponses(List<QuizzResponse> newQuizzResponses, Action<string, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (newQuizzResponses == null) {
                Debug.LogError("DbManager - we need set a new User valid");
                return false;
            }
            

            // 1. Format attribute
            List<string> values = new List<string>();

            // Each response's values are appended in list order; a null entry throws before any
            // request.
            foreach (QuizzResponse response in newQuizzResponses)
            {
                values.AddRange(response.GetValues(false));
            }

            // 2. Sql request
            mSqlHandler.SaveData(QuizzResponse.GetColumns(false), values, "quizz_reponses", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        /// <summary>
        /// Removes only the quizz row. Nothing here removes its responses; that is done by
        /// DeleteQuizzResponseWithIdQuizz.
        /// </summary>
        public static bool DeleteQuizz(int idQuizz, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "quizz.id = " + idQuizz;

            // 2. Sql request
            mSqlHandler.DeleteData("quizz", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Deletes every response whose id_Quizz matches in one request, e.g. idQuizz 5 removes all
        /// rows where "quizz_reponses.id_Quizz = 5".
        /// </summary>
        public static bool DeleteQuizzResponseWithIdQuizz(int idQuizz, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "quizz_reponses.id_Quizz = " + idQuizz;

            // 2. Sql request
            mSqlHandler.DeleteData("quizz_reponses", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        
        /// <summary>
        /// Deletes a single response by its own id, not by quizz.
        /// </summary>
        public static bool DeleteQuizzResponse(int idQuizzResponse, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }
            
            // 1. Format attribute
            string condition = "quizz_reponses.id = " + idQuizzResponse;

            // 2. Sql request
            mSqlHandler.DeleteData("quizz_reponses", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Updates the quizz row with currentQuizz.Id. No time stamp is set.
        /// </summary>
        public static bool UpdateQuizz(Quizz currentQuizz, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentQuizz == null) {
                Debug.LogError("DbManager - we need set a new currentQuizz valid");
                return false;
            }
            
            // 1. Format attribute
            List<string> values = currentQuizz.GetValues(false);
            string condition = "quizz.id = " + currentQuizz.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(Quizz.GetColumns(false), values, "quizz", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }
        /// <summary>
        /// Updates one quizz_reponses row by currentQuizzResponse.Id.
        /// </summary>
        public static bool UpdateQuizzResponse(QuizzResponse currentQuizzResponse, Action<ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            if (currentQuizzResponse == null) {
                Debug.LogError("DbManager - we need set a new currentQuizzResponses valid");
                return false;
            }
            
            // 1. Format attribute
            List<string> values = currentQuizzResponse.GetValues(false);
            // For example, Id 77 gives "quizz_reponses.id = 77".
            string condition = "quizz_reponses.id = " + currentQuizzResponse.Id;

            // 2. Sql request
            mSqlHandler.UpdateData(QuizzResponse.GetColumns(false), values, "quizz_reponses", condition, (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Records one answer outcome in "user_quizz_results" without a model class. The column and
        /// value lists are built inline, and the method always returns true.
        /// </summary>
        public static bool NewUserResult(int userId, int quizzId, bool correct, Action<string, ErrorDB> callback) {
            // These three names must stay in the same order as the three values below, since they
            // are paired by position.
            List<string> columns = new List<string> {
                "user_id",
                "quizz_id",
                "result"
            };

            // For example, user 3 and quizz 8 give "3", "8" and the converted flag. Ints go
            // through ToString, the bool through Convert.BoolToSqlString.
            List<string> values = new List<string> {
                userId.ToString(),
                quizzId.ToString(),
                Convert.BoolToSqlString(correct)
            };

            // 2. Sql request
            mSqlHandler.SaveData(columns, values, "user_quizz_results", (string result, bool error) => {
                CheckResponse(result, error, callback);
            });
            return true;
        }

        /// <summary>
        /// Sends a batch of prepared requests in one handler call and passes back the handler's
        /// Response list unchanged on success.
        /// </summary>
        public static bool ExecMultiRequest(List<MySql.Request> requests, Action<List<Response>, ErrorDB> callback) {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            // A null or empty batch is answered at once, before any request, with a null list and
            // NO_ERROR. Callers must therefore accept a null list together with NO_ERROR.
            if (requests == null || requests.Count == 0) {
                callback.Invoke(null, ErrorDB.NO_ERROR);
                return true;
            }

            mSqlHandler.MultiRequest(requests, delegate (List<Response> results, bool error) {
                // On error, the first response's text is logged if there is one. The caller gets
                // null with SQL_ERROR, so any responses that did come back are not passed on.
                if (error) {
                    if (results != null && results.Count > 0)
                        Debug.LogError(results[0].GetResult());
                    else
                        Debug.LogError("Error");

                    callback.Invoke(null, ErrorDB.SQL_ERROR);
                }
                else {
                    // A reply without errors but with no responses maps to NO_RESULT; otherwise
                    // the list is passed on with NO_ERROR.
                    if (results == null || results.Count <= 0)
                        callback.Invoke(null, ErrorDB.NO_RESULT);
                    else
                        callback.Invoke(results, ErrorDB.NO_ERROR);
                    
                }
            });
            return true;
        }

        /// <summary>
        /// Splits one returned row into fields on '|' and keeps empty fields, e.g. "7|Hall||2"
        /// gives ["7", "Hall", "", "2"]. A field whose text holds '|' comes out as two fields, and
        /// a null row throws NullReferenceException.
        /// </summary>
        public static List<string> SplitString(string str) {
            return str.Split('|').ToList();
        }

        private static void CheckResponse(string result, bool isPrivate, bool error, Action<string, bool, ErrorDB> callback) {
            if (error) {
                Debug.LogError(result);
                callback.Invoke(result, isPrivate, ErrorDB.SQL_ERROR);
            }
            else
                callback.Invoke(result, isPrivate, ErrorDB.NO_RESULT);
        }

        /// <summary>
        /// Maps a write reply for callbacks that also take the text. An error logs the text and
        /// passes SQL_ERROR; anything else passes NO_RESULT, with the handler's text handed over
        /// untouched.
        /// </summary>
        private static void CheckResponse(string result, bool error, Action<string, ErrorDB> callback) {
            if (error) {
                Debug.LogError(result);
                callback.Invoke(result, ErrorDB.SQL_ERROR);
            }
            else
                callback.Invoke(result, ErrorDB.NO_RESULT);
        }
        
        /// <summary>
        /// Same mapping for callbacks that take only the status. The text is logged on error and
        /// dropped otherwise.
        /// </summary>
        private static void CheckResponse(string result, bool error, Action<ErrorDB> callback) {
            if (error) {
                Debug.LogError(result);
                callback.Invoke(ErrorDB.SQL_ERROR);
            }
            else
                callback.Invoke(ErrorDB.NO_RESULT);
        }

        /// <summary>
        /// Shared read path for list callbacks. It fetches the given columns from the tables under
        /// the optional condition, then builds one T per returned row. The new() constraint is what
        /// lets it create each row's object.
        /// </summary>
        private static bool FindSqlClass<T>(Action<List<T>, ErrorDB> callback, List<string> columns, List<string> tables, string condition = "") where T : MotherSqlClass, new() {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            // The condition is passed as GetData's last argument, after the reply lambda.
            mSqlHandler.GetData(columns, tables, (List<string> results, bool error) => {
                // On error the first row, if any, is logged as the message, and the caller gets a
                // null list.
                if (error) {
                    if (results != null && results.Count > 0)
                        Debug.LogError(results[0]);
                    else
                        Debug.LogError("Error");
                        
                    callback.Invoke(null, ErrorDB.SQL_ERROR);
                    return;
                }

                // No rows is not an error. The callback gets null rather than an empty list, so
                // callers must check for null before iterating.
                if (results == null || results.Count <= 0) {
                    callback.Invoke(null, ErrorDB.NO_RESULT);
                    return;
                }
                    
                List<T> Ts = null;
                ErrorDB result;

                try {
                    Ts = new List<T>();
                
                    // Each row string becomes its own object, e.g. rows "1|A" and "2|B" give two
                    // instances, filled with ["1", "A"] and ["2", "B"].
                    foreach (string r in results) {
                        T object_t = new T();
                        object_t.Fill(SplitString(r));
                        Ts.Add(object_t);
                    }

                    result = ErrorDB.NO_ERROR;
                }
                catch (Exception e) {
                    Debug.LogError(e);
                    result = ErrorDB.INSTANTIATION_ERROR;
                }
                callback?.Invoke(Ts, result);
            }, condition);
            return true;
        }

        /// <summary>
        /// Single-object read with the same fetch, logging and empty handling as the list version,
        /// but only one T is built from the result.
        /// </summary>
        private static bool FindSqlClass<T>(Action<T, ErrorDB> callback, List<string> columns, List<string> table, string condition) where T : MotherSqlClass, new() {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            mSqlHandler.GetData(columns, table, (List<string> result, bool error) => {
                if (error) {
                    if (result != null && result.Count > 0)
                        Debug.LogError(result[0]);
                    else
                        Debug.LogError("Error findSqlClass");
                        
                    // For a class type T, default is null, so both the error case and the empty
                    // case hand the caller null.
                    callback.Invoke(default, ErrorDB.SQL_ERROR);
                    return;
                }

                if (result == null || result.Count <= 0) {
                    callback.Invoke(default, ErrorDB.NO_RESULT);
                    return;
                }
                    
                T object_t = new T();


                // With exactly one row, that row is split on '|' and its fields fill the object,
                // e.g. ["4|Lobby|1"] becomes ["4", "Lobby", "1"]. With two or more rows, the row
                // strings go to Fill unsplit, one whole row per list entry.
                if (result.Count == 1) {
                    result = SplitString(result.First());
                }

                ErrorDB resultError;

                // If Fill throws, the partly filled object is still passed on, with
                // INSTANTIATION_ERROR instead of NO_ERROR.
                try {
                    object_t.Fill(result);
                    resultError = ErrorDB.NO_ERROR;
                }
                catch (Exception e) {
                    Debug.LogError(e);
                    resultError = ErrorDB.INSTANTIATION_ERROR;
                }
                callback?.Invoke(object_t, resultError);
            }, condition);
            return true;
        }

        private static bool FindSqlClass<T>(string request, Action<T, ErrorDB> callback) where T : MotherSqlClass, new() {
            if (callback == null) {
                Debug.LogError("DbManager - we need set a callback valid");
                return false;
            }

            mSqlHandler.CustomRequest(request, (List<string> result, bool error) => {
                if (error) {
                    if (result != null && result.Count > 0)
                        Debug.LogError(result[0]);
                    else
                        Debug.LogError("Error findSqlClass");
                        
                    callback.Invoke(default, ErrorDB.SQL_ERROR);
                    return;
                }

                if (result == null || result.Count <= 0) {
                    callback.Invoke(default, ErrorDB.NO_RESULT);
                    return;
                }
                    
                T object_t = new T();

                ErrorDB resultError;

                try {
                    object_t.Fill(result);
                    resultError = ErrorDB.NO_ERROR;
                }
                catch (Exception e) {
                    Debug.LogError(e);
                    resultError = ErrorDB.INSTANTIATION_ERROR;
                }
                callback?.Invoke(object_t, resultError);
            });
            return true;
        }

    }
}
