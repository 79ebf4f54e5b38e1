/*
 * Builds an accent-free full-text copy of page text inside an existing SQLite file and searches
 * it. SetDatabaseFile records the path and opens the file. If the FTS3 table pageSearch does not
 * exist yet, it fills that table from pageContent with diacritics stripped. Search matches a
 * substring in pageSearch, groups the hits by page set and attaches word positions from the word
 * table. It also stores the query so SearchFromPage can repeat the word lookup for one page set.
 * The path and last query are static and shared by every instance, while each instance keeps its
 * own connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyriLia.Framework.IO;
using CyriLia.Framework.Log;
using CyriLia.Framework.Repository.Search;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Extensions;
using MvvmCross;
using CyriLia.Framework.Model.Search;

namespace CyriLia.Framework.Repository
{
    [InstanceIoC]
    public class SearchRepository : ISearchRepository
    {
        /// <summary>
        /// Row shapes for reading pageContent and the pageSearch FTS table.
        /// </summary>
        class PageContentSearch
        {
            [SQLite.Column("pageId")]
            public int PageId { get; set; }
            [SQLite.Column("pageSetId")]
            public int PageSetId { get; set; }
            [SQLite.Column("sectionId")]
            public int SectionId { get; set; }
            [SQLite.Column("pageIndex")]
            public int PageIndex { get; set; }
            [SQLite.Column("sectionIndex")]
            public int SectionIndex { get; set; }
            [SQLite.Column("pageOrientation")]
            public string PageOrientation { get; set; }

            [SQLite.Column("content")]
            public string Content { get; set; }
        }

        /// <summary>
        /// Row shape whose column names follow the c&lt;index&gt;&lt;name&gt; form SQLite uses for
        /// the columns of an FTS3 table's internal content table.
        /// </summary>
        class PageContentSearchWP
        {
            [SQLite.Column("c0pageId")]
            public int PageId { get; set; }
            [SQLite.Column("c1pageSetId")]
            public int PageSetId { get; set; }
            [SQLite.Column("c2sectionId")]
            public int SectionId { get; set; }
            [SQLite.Column("c3pageIndex")]
            public int PageIndex { get; set; }
            [SQLite.Column("c4sectionIndex")]
            public int SectionIndex { get; set; }
            [SQLite.Column("c5pageOrientation")]
            public string PageOrientation { get; set; }

            [SQLite.Column("c6content")]
            public string Content { get; set; }
        }

        /// <summary>
        /// Set by SetDatabaseFile, or opened lazily from the shared path; it stays null if opening
        /// failed.
        /// </summary>
        private SQLite.SQLiteAsyncConnection Db { get; set; }
        private static readonly ILog log = LogManager.GetLogger(typeof(SearchRepository));
        private IRDPFileSystem fileSystem;

        public SearchRepository(IRDPFileSystem fileSystem)
        {

            this.fileSystem = fileSystem;
        }


        /// <summary>
        /// The path is stored before the existence check. It stays set even when false is returned,
        /// and later searches will try to open it.
        /// </summary>
        public async Task<bool> SetDatabaseFile(string path)
        {
            bool pathExists = await this.fileSystem.File.Exists(path).ConfigureAwait(false);
            pathLocal = path;
            if (pathExists)
            {
                Db = await GetConnection(path).ConfigureAwait(false);
                await InitializeSearchTable().ConfigureAwait(false);
                return true;
            }

            return false;

        }

        /// <summary>
        /// Create is not among the flags, so SQLite will not make a missing file. If opening
        /// throws, the error is logged, the file is deleted and null is returned.
        /// </summary>
        private async Task<SQLite.SQLiteAsyncConnection> GetConnection(string path)
        {
            var deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            var fs = Mvx.IoCProvider.Resolve<IRDPFileSystem>();
            var richPacksDir = deviceInfo.RichPacksDir;
            try
            {
                return new SQLite.SQLiteAsyncConnection(path, SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.SharedCache);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                if (await fileSystem.File.Exists(path).ConfigureAwait(false))
                {
                    await fileSystem.File.Delete(path).ConfigureAwait(false);
                }

            }
            return null;
        }

        /// <summary>
        /// Returns false when no path has been set, and opens the connection first if needed.
        /// </summary>
        private async Task<bool> PageSearchTableExists()
        {
            if (pathLocal == null)
                return false;

            if (this.Db == null)
            {
                this.Db = await GetConnection(pathLocal).ConfigureAwait(false);
            }

            var query = "SELECT name FROM sqlite_master WHERE type='table' AND name='pageSearch'";
            // sqlite-net maps no rows to object any more: a row shape of this file is used.
            var result = await this.Db.QueryAsync<PageContentSearch>(query).ConfigureAwait(false);
            return result != null && result.Count > 0;
        }

        /// <summary>
        /// Set by Search and read by SearchFromPage; static, so every instance shares it.
        /// </summary>
        public static string lastQuery;
        static string pathLocal = null;
        private async Task InitializeSearchTable()
        {
            try
            {
                var exists = await PageSearchTableExists().ConfigureAwait(false);
                if (exists)
                    return;

                // FTS3 ignores the declared column types.
                var sql = "CREATE VIRTUAL TABLE pageSearch using fts3 ";
                sql += "( pageId DOUBLE, pageSetId DOUBLE, sectionId DOUBLE, pageIndex INTEGER, sectionIndex INTEGER, pageOrientation VARCHAR, content TEXT)";
                await this.Db.ExecuteAsync(sql).ConfigureAwait(false);

                // All pageContent rows are read into memory and then inserted in one transaction,
                // so the inserts succeed or fail together. The CREATE above runs outside that
                // transaction. If the inserts fail, the empty table remains, and later calls see
                // it as existing and skip filling it.
                var sourceContents = await Db.QueryAsync<PageContentSearch>("select * from pageContent").ConfigureAwait(false);
                await this.Db.RunInTransactionAsync((obj) =>
                {
                    var insertSql = "INSERT INTO pageSearch (pageId, pageSetId, sectionId, pageIndex, sectionIndex, pageOrientation, content) VALUES (?, ?, ?, ?, ?, ?, ?)";
                    foreach (var pageContent in sourceContents)
                    {
                        // Diacritics are stripped here and also from the query in Search, so
                        // matching ignores accents.
                        var content = pageContent.Content.RemoveDiacritics();
                        obj.Execute(insertSql, pageContent.PageId, pageContent.PageSetId, pageContent.SectionId, pageContent.PageIndex, pageContent.SectionIndex, pageContent.PageOrientation, content);
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Returns null when no file has been set, and an empty list when nothing matches.
        /// </summary>
        public async Task<List<ISearchResult>> Search(String userQuery)
        {
            if (pathLocal == null)
            {
                return null;
            }

            if (this.Db == null)
            {
                this.Db = await GetConnection(pathLocal).ConfigureAwait(false);
            }

            lastQuery = userQuery;
            String query = userQuery.RemoveDiacritics();
            // The % signs make LIKE match a substring. LIKE scans the rows and does not use the
            // FTS index, and for ASCII letters it ignores case.
            query = "%" + query + "%";

            var contents = await Db.QueryAsync<PageContentSearch>("SELECT pageId FROM pageSearch WHERE content like ? order by pageSetId", query).ConfigureAwait(false);
            if (contents == null || contents.Count == 0)
            {
                return new List<ISearchResult>();
            }

            // Results are keyed by page set, so several matching pages in one set collapse into
            // one result and the last one read wins. For hits in sets 5, 5 and 8, the ids run 1, 2
            // and 3, so the list holds set 5 with Id 2 and set 8 with Id 3.
            var results = new Dictionary<int, ISearchResult>();
            var id = 1;

            foreach (var c in contents)
            {
                // One extra query per hit reads the page set and the unstripped text from
                // pageContent; hits without a pageContent row are skipped.
                var pc = (await Db.QueryAsync<PageContentSearch>("SELECT pageSetId, content FROM pageContent WHERE pageId = ? LIMIT 1", c.PageId).ConfigureAwait(false)).FirstOrDefault();
                if (pc == null)
                    continue;

                results[pc.PageSetId] = new SearchResult()
                {
                    Id = id++,
                    PageSetId = pc.PageSetId,
                    FullContents = pc.Content,
                    Words = new List<IWord>()
                };

            }

            // Words come from the unstripped query and are matched whole against the word table,
            // not as substrings. For "red car" the SQL becomes WHERE word = ? COLLATE NOCASE OR
            // word = ?, with the parameters red and car.
            String[] words = userQuery.Split(' ');

            //prepare an artificial sql param
            StringBuilder sb = new StringBuilder("SELECT x, y, w, h, pageSetId FROM word WHERE word = ? COLLATE NOCASE");
            if (words.Length > 0)
            {
                for (int i = 1; i < words.Length; i++)
                {
                    sb.Append(" OR word = ?");
                }
            }

            List<Word> wordResults = await Db.QueryAsync<Word>(sb.ToString(), words).ConfigureAwait(false);
            foreach (var w in wordResults)
            {
                // Word positions for page sets that had no text hit are dropped.
                if (results.ContainsKey(w.PageSetId))
                {
                    results[w.PageSetId].Words.Add(w);

                }

            }
            var list = results.Values.ToList();
            return list;
        }

        /// <summary>
        /// Repeats the word lookup of the last Search for one page set. Returns null when no file
        /// or query is set, or when the set has no pageContent row.
        /// </summary>
        public async Task<ISearchResult> SearchFromPage(int PageSetId)
        {
            if (pathLocal == null || lastQuery == null || lastQuery.Trim() == "")
            {
                return null;
            }

            if (this.Db == null)
            {
                this.Db = await GetConnection(pathLocal);
            }

            var pc = (await Db.QueryAsync<PageContentSearch>("SELECT pageSetId, content FROM pageContent WHERE pageSetId = ? LIMIT 1", PageSetId)).FirstOrDefault();
            if (pc == null)
                return null;

            var searchResult = new SearchResult()
            {
                Id = 1,
                PageSetId = pc.PageSetId,
                FullContents = pc.Content,
                Words = new List<IWord>()
            };

            String[] words = lastQuery?.Split(' ');

            //prepare an artificial sql param
            StringBuilder sb = new StringBuilder("SELECT x, y, w, h, pageSetId FROM word WHERE pageSetId = ? AND (word = ? COLLATE NOCASE");
            if (words.Length > 0)
            {
                for (int i = 1; i < words.Length; i++)
                {
                    sb.Append(" OR word = ?");
                }

            }
            sb.Append(")");

            // The page set id comes first to fill the pageSetId placeholder, then one parameter
            // per word. For set 7 and "red car" the parameters are 7, red and car.
            object[] parameters = new object[] { PageSetId }.Concat(words).ToArray();
            List<Word> wordResults = await Db.QueryAsync<Word>(sb.ToString(), parameters).ConfigureAwait(false);
            foreach (var w in wordResults)
            {
                searchResult.Words.Add(w);
            }

            return searchResult;
        }

        /// <summary>
        /// The fields are static, so this clears the path and query for every instance. Afterwards
        /// Search and SearchFromPage return null until SetDatabaseFile runs again; Db is left as it
        /// is.
        /// </summary>
        public void CleanSearch()
        {
            lastQuery = null;
            pathLocal = null;
        }

        /// <summary>
        /// Only drops the reference to the connection.
        /// </summary>
        public void Dispose()
        {
            if (Db != null)
                Db = null;
        }
    }


}
