using Microsoft.Data.Sqlite;
using DiskCatalog.Models;

namespace DiskCatalog.Services
{
    /// <summary>
    /// Holds the database path and at most one shared SqliteConnection, created on first use;
    /// IDisposable exists to close that connection.
    /// </summary>
    public class DatabaseService : IDisposable
    {
        /// <summary>
        /// Built once from the chosen file path, and every connection, shared or private, is opened
        /// with it, so all of them point at the same file.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Kept apart from the connection string because DeleteDiskAsync and VacuumAsync build the
        /// -wal and -shm side-file names by appending suffixes to it.
        /// </summary>
        private readonly string _dbFile;
        /// <summary>
        /// Null until GetConnection first runs, and null again after DeleteDiskAsync or VacuumAsync
        /// close it; data methods reach it only through GetConnection, which reopens it when it is
        /// null.
        /// </summary>
        private SqliteConnection? _connection;
        /// <summary>
        /// Set only by Dispose, so a second Dispose call skips closing the connection again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Tworzy nowy serwis bazy danych.
        /// </summary>
        /// <param name="dbPath">
        /// Ścieżka do pliku bazy danych.
        /// Jeśli null - używa domyślnej lokalizacji (AppData/DiskCatalog/disk_catalog.db).
        /// </param>
        public DatabaseService(string? dbPath = null)
        {
            // CreateDirectory does nothing when the folder already exists, and it runs even when a
            // custom dbPath is passed, so the default folder exists in both cases.
            var appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DiskCatalog"
            );
            Directory.CreateDirectory(appDataPath);

            // A null dbPath falls back to the default file in that folder; a given path is used
            // unchanged, and a relative one resolves against the process working directory.
            var dbFile = dbPath ?? Path.Combine(appDataPath, "disk_catalog.db");
            _connectionString = $"Data Source={dbFile}";
            _dbFile = dbFile;

            // EnableAutoVacuum opens and closes its own short connection before Initialize opens
            // the long-lived shared one, so its one-time VACUUM does not run while another
            // connection from this service is open.
            EnableAutoVacuum(dbFile);
            Initialize();
        }

        /// <summary>
        /// Włącza AUTO_VACUUM dla istniejących baz danych.
        /// Auto_vacuum automatycznie odzyskuje miejsce po DELETE.
        /// UWAGA: Wymaga VACUUM - trwa chwilę dla dużych baz!
        /// </summary>
        private static void EnableAutoVacuum(string dbPath)
        {
            if (!File.Exists(dbPath)) return;

            // Sprawdź czy już włączone (plik marker obok bazy)
            var markerPath = dbPath + ".autovacuum";
            // The marker is a plain file next to the database: catalog.db gets
            // catalog.db.autovacuum. Once it exists, the check and VACUUM are skipped for that
            // path, whatever mode the database is in.
            if (File.Exists(markerPath)) return;

            try
            {
                using var conn = new SqliteConnection($"Data Source={dbPath}");
                conn.Open();

                using var cmd = conn.CreateCommand();
                cmd.CommandText = "PRAGMA auto_vacuum";
                var currentMode = Convert.ToInt32(cmd.ExecuteScalar());

                if (currentMode == 0)
                {
                    // Włącz auto_vacuum w trybie FULL
                    using var setCmd = conn.CreateCommand();
                    setCmd.CommandText = "PRAGMA auto_vacuum = FULL";
                    setCmd.ExecuteNonQuery();

                    // Wykonaj jednorazowy VACUUM aby zastosować zmianę
                    using var vacuumCmd = conn.CreateCommand();
                    // On a database that already has tables, SQLite applies a new auto_vacuum
                    // setting only when the file is rebuilt, so this VACUUM is what actually
                    // switches the mode. It rewrites the whole file, and its time grows with the
                    // database size.
                    vacuumCmd.CommandText = "VACUUM";
                    vacuumCmd.ExecuteNonQuery();
                }

                // The marker is written only after every earlier step succeeded. Any exception
                // jumps to the catch before the marker exists, so the whole check runs again the
                // next time the service is constructed.
                conn.Close();

                // Utwórz marker żeby nie powtarzać
                File.WriteAllText(markerPath, "auto_vacuum enabled");
            }
            catch
            {
                // Ignoruj błędy - baza będzie działać normalnie bez auto_vacuum
            }
        }

        private SqliteConnection GetConnection()
        {
            if (_connection == null)
            {
                _connection = new SqliteConnection(_connectionString);
                _connection.Open();

                using var cmd = _connection.CreateCommand();
                // journal_mode WAL is stored in the database file; the other settings last only
                // for this connection. WAL lets readers work alongside a writer, and synchronous
                // NORMAL syncs less often in WAL mode. cache_size -64000 asks for about 64000 KiB
                // of page cache, temp_store keeps temporary tables in memory, and mmap_size allows
                // 268435456 bytes (256 MiB) of memory-mapped reads. auto_vacuum FULL takes effect
                // on a file with no tables yet; an existing file needs the VACUUM in
                // EnableAutoVacuum.
                cmd.CommandText = @"
                PRAGMA journal_mode = WAL;
                PRAGMA synchronous = NORMAL;
                PRAGMA cache_size = -64000;
                PRAGMA temp_store = MEMORY;
                PRAGMA mmap_size = 268435456;
                PRAGMA auto_vacuum = FULL;
            ";
                cmd.ExecuteNonQuery();
            }
            return _connection;
        }

        /// <summary>
        /// Wykonuje migracje schematu (dla backwards compatibility).
        /// </summary>
        private void RunMigrations(SqliteConnection conn)
        {
            // CREATE TABLE IF NOT EXISTS in Initialize leaves an existing table as it is, so
            // columns added to the schema later must be added here with ALTER TABLE for older
            // databases. A brand-new file has neither table yet, so every branch below is skipped.
            // One command is reused by changing its text.
            using var cmd = conn.CreateCommand();

            // Migracja: dodaj kolumny file_count i total_size do tabeli files
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='files'";
            // ExecuteScalar returns null when the sqlite_master query finds no row, which is how a
            // missing table is detected.
            var tableExists = cmd.ExecuteScalar() != null;

            if (tableExists)
            {
                // Sprawdź czy kolumny już istnieją
                cmd.CommandText = "PRAGMA table_info(files)";
                bool hasFileCount = false;
                bool hasTotalSize = false;

                // table_info yields one row per column, with the column name at ordinal 1. The
                // using block closes the reader before the same command is reused for ALTER TABLE.
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var columnName = reader.GetString(1);
                        if (columnName == "file_count") hasFileCount = true;
                        if (columnName == "total_size") hasTotalSize = true;
                    }
                }

                // Dodaj brakujące kolumny
                if (!hasFileCount)
                {
                    // ADD COLUMN with DEFAULT 0 gives every existing row 0. Old folder rows
                    // therefore stay out of the largest-folder list in GetStatisticsAsync, which
                    // requires total_size > 0, until UpdateFolderStatsAsync writes real totals.
                    cmd.CommandText = "ALTER TABLE files ADD COLUMN file_count INTEGER DEFAULT 0";
                    cmd.ExecuteNonQuery();
                }

                if (!hasTotalSize)
                {
                    cmd.CommandText = "ALTER TABLE files ADD COLUMN total_size INTEGER DEFAULT 0";
                    cmd.ExecuteNonQuery();
                }
            }

            // Migracja: dodaj kolumnę media_type do tabeli disks
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='disks'";
            // Same check for disks: media_type is added with DEFAULT 0 when missing, and ReadDisk
            // casts that integer straight to MediaType.
            var disksTableExists = cmd.ExecuteScalar() != null;

            if (disksTableExists)
            {
                cmd.CommandText = "PRAGMA table_info(disks)";
                bool hasMediaType = false;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.GetString(1) == "media_type") hasMediaType = true;
                    }
                }

                if (!hasMediaType)
                {
                    cmd.CommandText = "ALTER TABLE disks ADD COLUMN media_type INTEGER DEFAULT 0";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Called once from the constructor: migrations, then the schema script, then category
        /// seeding. Every CREATE uses IF NOT EXISTS, so on an existing database nothing already
        /// there is replaced.
        /// </summary>
        private void Initialize()
        {
            var conn = GetConnection();
            using var cmd = conn.CreateCommand();

            // Run migrations first (for existing databases)
            RunMigrations(conn);

            // ExecuteNonQuery runs each statement of this script in turn. files_fts is an
            // external-content FTS5 index over filename and path, keyed by files.id, so the
            // triggers must mirror every change. An insert adds entries; a delete or update first
            // sends the special 'delete' command with the old text, which must match what was
            // indexed. The (disk_id, parent_id) and (disk_id, is_folder) indexes serve the tree
            // and folder-only queries. scan_changes rows hang off scan_history, which hangs off
            // disks.
            cmd.CommandText = @"
            -- Disks table
            CREATE TABLE IF NOT EXISTS disks (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                name TEXT UNIQUE NOT NULL,
                volume_label TEXT,
                volume_serial TEXT,
                original_path TEXT,
                total_size INTEGER DEFAULT 0,
                total_files INTEGER DEFAULT 0,
                total_folders INTEGER DEFAULT 0,
                scan_date TEXT,
                scan_duration INTEGER,
                category TEXT,
                notes TEXT,
                color TEXT,
                media_type INTEGER DEFAULT 0,
                created_at TEXT DEFAULT CURRENT_TIMESTAMP,
                updated_at TEXT DEFAULT CURRENT_TIMESTAMP
            );

            -- Files table
            CREATE TABLE IF NOT EXISTS files (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                disk_id INTEGER NOT NULL,
                parent_id INTEGER,
                path TEXT NOT NULL,
                filename TEXT NOT NULL,
                extension TEXT,
                size INTEGER DEFAULT 0,
                modified_date TEXT,
                created_date TEXT,
                is_folder INTEGER DEFAULT 0,
                depth INTEGER DEFAULT 0,
                file_hash TEXT,
                attributes TEXT,
                file_count INTEGER DEFAULT 0,
                total_size INTEGER DEFAULT 0,
                FOREIGN KEY (disk_id) REFERENCES disks(id) ON DELETE CASCADE
            );

            -- Indexes
            CREATE INDEX IF NOT EXISTS idx_files_disk_id ON files(disk_id);
            CREATE INDEX IF NOT EXISTS idx_files_path ON files(path);
            CREATE INDEX IF NOT EXISTS idx_files_filename ON files(filename);
            CREATE INDEX IF NOT EXISTS idx_files_extension ON files(extension);
            CREATE INDEX IF NOT EXISTS idx_files_size ON files(size);
            CREATE INDEX IF NOT EXISTS idx_files_parent ON files(disk_id, parent_id);
            CREATE INDEX IF NOT EXISTS idx_files_is_folder ON files(disk_id, is_folder);

            -- Categories table
            CREATE TABLE IF NOT EXISTS categories (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                name TEXT UNIQUE NOT NULL,
                color TEXT,
                icon TEXT
            );

            -- Settings table
            CREATE TABLE IF NOT EXISTS settings (
                key TEXT PRIMARY KEY,
                value TEXT
            );

            -- FTS5 virtual table for full-text search
            CREATE VIRTUAL TABLE IF NOT EXISTS files_fts USING fts5(
                filename,
                path,
                content='files',
                content_rowid='id'
            );

            -- Triggers for FTS sync
            CREATE TRIGGER IF NOT EXISTS files_ai AFTER INSERT ON files BEGIN
                INSERT INTO files_fts(rowid, filename, path) VALUES (new.id, new.filename, new.path);
            END;

            CREATE TRIGGER IF NOT EXISTS files_ad AFTER DELETE ON files BEGIN
                INSERT INTO files_fts(files_fts, rowid, filename, path) VALUES('delete', old.id, old.filename, old.path);
            END;

            CREATE TRIGGER IF NOT EXISTS files_au AFTER UPDATE ON files BEGIN
                INSERT INTO files_fts(files_fts, rowid, filename, path) VALUES('delete', old.id, old.filename, old.path);
                INSERT INTO files_fts(rowid, filename, path) VALUES (new.id, new.filename, new.path);
            END;

            -- Tags table
            CREATE TABLE IF NOT EXISTS tags (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                name TEXT UNIQUE NOT NULL,
                color TEXT DEFAULT '#2196F3',
                icon TEXT
            );

            -- File-Tag junction table (many-to-many)
            CREATE TABLE IF NOT EXISTS file_tags (
                file_id INTEGER NOT NULL,
                tag_id INTEGER NOT NULL,
                created_at TEXT DEFAULT CURRENT_TIMESTAMP,
                PRIMARY KEY (file_id, tag_id),
                FOREIGN KEY (file_id) REFERENCES files(id) ON DELETE CASCADE,
                FOREIGN KEY (tag_id) REFERENCES tags(id) ON DELETE CASCADE
            );

            -- Folder notes table
            CREATE TABLE IF NOT EXISTS folder_notes (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                file_id INTEGER UNIQUE NOT NULL,
                note TEXT NOT NULL,
                created_at TEXT DEFAULT CURRENT_TIMESTAMP,
                updated_at TEXT DEFAULT CURRENT_TIMESTAMP,
                FOREIGN KEY (file_id) REFERENCES files(id) ON DELETE CASCADE
            );

            -- Scan history table
            CREATE TABLE IF NOT EXISTS scan_history (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                disk_id INTEGER NOT NULL,
                scan_date TEXT NOT NULL,
                total_files INTEGER DEFAULT 0,
                total_folders INTEGER DEFAULT 0,
                total_size INTEGER DEFAULT 0,
                duration_seconds INTEGER DEFAULT 0,
                FOREIGN KEY (disk_id) REFERENCES disks(id) ON DELETE CASCADE
            );

            -- Scan changes table (stores what changed between scans)
            CREATE TABLE IF NOT EXISTS scan_changes (
                id INTEGER PRIMARY KEY AUTOINCREMENT,
                scan_history_id INTEGER NOT NULL,
                change_type TEXT NOT NULL,
                file_path TEXT NOT NULL,
                file_name TEXT NOT NULL,
                file_size INTEGER DEFAULT 0,
                FOREIGN KEY (scan_history_id) REFERENCES scan_history(id) ON DELETE CASCADE
            );

            -- Indexes for new tables
            CREATE INDEX IF NOT EXISTS idx_file_tags_file ON file_tags(file_id);
            CREATE INDEX IF NOT EXISTS idx_file_tags_tag ON file_tags(tag_id);
            CREATE INDEX IF NOT EXISTS idx_folder_notes_file ON folder_notes(file_id);
            CREATE INDEX IF NOT EXISTS idx_scan_history_disk ON scan_history(disk_id);
            CREATE INDEX IF NOT EXISTS idx_scan_changes_history ON scan_changes(scan_history_id);
        ";
            cmd.ExecuteNonQuery();

            // Create default categories
            cmd.CommandText = "SELECT COUNT(*) FROM categories";
            // Categories are seeded only when the table is empty. Removing every category brings
            // the defaults back on the next start, while a database with at least one category is
            // left alone.
            var count = Convert.ToInt64(cmd.ExecuteScalar());
            if (count == 0)
            {
                foreach (var category in Category.GetDefaultCategories())
                {
                    cmd.CommandText = "INSERT INTO categories (name, color, icon) VALUES (@name, @color, @icon)";
                    // The same command is reused for each insert, so the previous category's
                    // parameters are cleared before the new values are bound.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@name", category.Name);
                    cmd.Parameters.AddWithValue("@color", category.Color ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@icon", category.Icon ?? (object)DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Disk operations
        public async Task<List<Disk>> GetAllDisksAsync()
        {
            // Returns every disk ordered by name; an empty table gives an empty list, not null.
            var disks = new List<Disk>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT * FROM disks ORDER BY name";
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                disks.Add(ReadDisk(reader));
            }
            return disks;
        }

        /// <summary>
        /// Returns null when no row has that id. id is the primary key, so at most one row is read.
        /// </summary>
        public async Task<Disk?> GetDiskByIdAsync(long id)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT * FROM disks WHERE id = @id";
            cmd.Parameters.AddWithValue("@id", id);
            await using var reader = await cmd.ExecuteReaderAsync();

            return await reader.ReadAsync() ? ReadDisk(reader) : null;
        }

        /// <summary>
        /// name is UNIQUE, so at most one row matches. '=' uses SQLite's default binary collation
        /// here, so letter case must match exactly.
        /// </summary>
        public async Task<Disk?> GetDiskByNameAsync(string name)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT * FROM disks WHERE name = @name";
            cmd.Parameters.AddWithValue("@name", name);
            await using var reader = await cmd.ExecuteReaderAsync();

            return await reader.ReadAsync() ? ReadDisk(reader) : null;
        }

        /// <summary>
        /// Runs the INSERT and SELECT last_insert_rowid() as one command on the shared connection
        /// and returns the new id; disk.Id itself is not set here. A name already in use breaks the
        /// UNIQUE constraint and makes the call throw.
        /// </summary>
        public async Task<long> InsertDiskAsync(Disk disk)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
            INSERT INTO disks (name, volume_label, volume_serial, original_path, total_size, total_files, total_folders, scan_date, scan_duration, category, notes, color, media_type)
            VALUES (@name, @volume_label, @volume_serial, @original_path, @total_size, @total_files, @total_folders, @scan_date, @scan_duration, @category, @notes, @color, @media_type);
            SELECT last_insert_rowid();
        ";
            AddDiskParameters(cmd, disk);

            var result = await cmd.ExecuteScalarAsync();
            return Convert.ToInt64(result);
        }

        public async Task UpdateDiskAsync(Disk disk)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // Every stored column except created_at is replaced from the object, so a property
            // left at its default overwrites what was stored. updated_at is refreshed by SQLite.
            // An Id that matches no row changes nothing.
            cmd.CommandText = @"
            UPDATE disks SET
                name = @name,
                volume_label = @volume_label,
                volume_serial = @volume_serial,
                original_path = @original_path,
                total_size = @total_size,
                total_files = @total_files,
                total_folders = @total_folders,
                scan_date = @scan_date,
                scan_duration = @scan_duration,
                category = @category,
                notes = @notes,
                color = @color,
                media_type = @media_type,
                updated_at = CURRENT_TIMESTAMP
            WHERE id = @id
        ";
            // Parameters bind by name, so adding @id before the shared disk parameters does not
            // affect the statement.
            cmd.Parameters.AddWithValue("@id", disk.Id);
            AddDiskParameters(cmd, disk);
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Removes a disk and all data tied to it, compacts the file and deletes the disk's media
        /// folders. It first disposes the shared connection and clears the pools, so no other
        /// connection from this process is open while VACUUM and the journal-mode switch run.
        /// _connection stays null afterwards, and the next GetConnection call reopens it.
        /// </summary>
        public async Task DeleteDiskAsync(long id)
        {
            // Zamknij główne połączenie
            if (_connection != null)
            {
                await _connection.CloseAsync();
                _connection.Dispose();
                _connection = null;
            }

            // Wyczyść pooled connections
            SqliteConnection.ClearAllPools();

            // Otwórz nowe połączenie do usuwania i VACUUM
            await using (var conn = new SqliteConnection(_connectionString))
            {
                // Each delete below runs as its own statement on this private connection with no
                // enclosing transaction, so each one commits by itself.
                await conn.OpenAsync();

                // Najpierw usuń rekordy FTS dla plików tego dysku
                await using var ftsCmd = conn.CreateCommand();
                // FTS rows are selected through the disk's file ids. Those ids still exist at this
                // point because the files are deleted further down.
                ftsCmd.CommandText = "DELETE FROM files_fts WHERE rowid IN (SELECT id FROM files WHERE disk_id = @id)";
                ftsCmd.Parameters.AddWithValue("@id", id);
                await ftsCmd.ExecuteNonQueryAsync();

                // Odbuduj cały indeks FTS (potrzebne po DELETE z content-based FTS table)
                await using var ftsRebuildCmd = conn.CreateCommand();
                // 'rebuild' refills the whole FTS index from the files table as it stands now,
                // before this disk's files are deleted. On a large catalog this reads every file
                // row.
                ftsRebuildCmd.CommandText = "INSERT INTO files_fts(files_fts) VALUES('rebuild')";
                await ftsRebuildCmd.ExecuteNonQueryAsync();

                // Usuń scan_changes dla skanów tego dysku
                await using var scanChangesCmd = conn.CreateCommand();
                // Child rows go first. scan_changes are found through scan_history, so they must
                // be removed before the history rows that link them to the disk.
                scanChangesCmd.CommandText = "DELETE FROM scan_changes WHERE scan_history_id IN (SELECT id FROM scan_history WHERE disk_id = @id)";
                scanChangesCmd.Parameters.AddWithValue("@id", id);
                await scanChangesCmd.ExecuteNonQueryAsync();

                // Usuń historię skanów
                await using var historyCmd = conn.CreateCommand();
                historyCmd.CommandText = "DELETE FROM scan_history WHERE disk_id = @id";
                historyCmd.Parameters.AddWithValue("@id", id);
                await historyCmd.ExecuteNonQueryAsync();

                // Usuń folder_notes, file_tags dla plików tego dysku
                await using var notesCmd = conn.CreateCommand();
                // folder_notes and file_tags find their rows through the disk's file ids, so both
                // run before the files are deleted; afterwards the subquery would find nothing.
                notesCmd.CommandText = "DELETE FROM folder_notes WHERE file_id IN (SELECT id FROM files WHERE disk_id = @id)";
                notesCmd.Parameters.AddWithValue("@id", id);
                await notesCmd.ExecuteNonQueryAsync();

                await using var tagsCmd = conn.CreateCommand();
                tagsCmd.CommandText = "DELETE FROM file_tags WHERE file_id IN (SELECT id FROM files WHERE disk_id = @id)";
                tagsCmd.Parameters.AddWithValue("@id", id);
                await tagsCmd.ExecuteNonQueryAsync();

                // Usuń wszystkie pliki tego dysku
                await using var filesCmd = conn.CreateCommand();
                // Each deleted row fires the files_ad trigger, which sends a 'delete' command to
                // files_fts for that row.
                filesCmd.CommandText = "DELETE FROM files WHERE disk_id = @id";
                filesCmd.Parameters.AddWithValue("@id", id);
                await filesCmd.ExecuteNonQueryAsync();

                // Usuń dysk
                await using var diskCmd = conn.CreateCommand();
                // The disk row goes last, after everything that refers to it.
                diskCmd.CommandText = "DELETE FROM disks WHERE id = @id";
                diskCmd.Parameters.AddWithValue("@id", id);
                await diskCmd.ExecuteNonQueryAsync();

                // Checkpoint WAL - przenieś dane z WAL do głównej bazy
                await using var checkpointCmd = conn.CreateCommand();
                // TRUNCATE copies all WAL content into the main file and resets the WAL to zero
                // length, so the following steps start from a database file that holds every
                // deletion.
                checkpointCmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE)";
                await checkpointCmd.ExecuteNonQueryAsync();

                // Przełącz na DELETE mode i zrób VACUUM
                await using var modeCmd = conn.CreateCommand();
                // Switching to the rollback journal lets VACUUM write the compacted database
                // straight into the main file instead of into the WAL.
                modeCmd.CommandText = "PRAGMA journal_mode = DELETE";
                await modeCmd.ExecuteNonQueryAsync();

                await using var vacuumCmd = conn.CreateCommand();
                // With auto_vacuum FULL, freed pages are already returned at each commit, but
                // VACUUM also rebuilds tables and indexes densely. While it runs it needs free
                // disk space of roughly the database size.
                vacuumCmd.CommandText = "VACUUM";
                await vacuumCmd.ExecuteNonQueryAsync();

                // Przywróć WAL mode
                await using var walModeCmd = conn.CreateCommand();
                // journal_mode is stored in the database file, so switching back to WAL here puts
                // later connections, including the reopened shared one, in WAL mode too.
                walModeCmd.CommandText = "PRAGMA journal_mode = WAL";
                await walModeCmd.ExecuteNonQueryAsync();
            }

            // Usuń pliki WAL i SHM
            try
            {
                // The side files are named by appending -wal and -shm to the database path. Any
                // failure to delete them, such as a file still held open, is ignored.
                var walPath = _dbFile + "-wal";
                var shmPath = _dbFile + "-shm";
                if (File.Exists(walPath)) File.Delete(walPath);
                if (File.Exists(shmPath)) File.Delete(shmPath);
            }
            catch { }

            // Usuń pliki miniaturek i audio podglądów dla tego dysku
            DeleteDiskMediaFiles(id);
        }

        /// <summary>
        /// Compacts the whole database without deleting any data. It follows the same sequence as
        /// DeleteDiskAsync: checkpoint, close, VACUUM with the rollback journal, back to WAL. Here
        /// the checkpoint runs on the shared connection before that connection is closed.
        /// </summary>
        public async Task VacuumAsync()
        {
            // Checkpoint WAL przed VACUUM - przenieś wszystkie zmiany do głównej bazy
            if (_connection != null)
            {
                // The checkpoint runs only when the shared connection is open. If it was never
                // opened or is already closed, the method goes straight to clearing the pools.
                await using (var checkpointCmd = _connection.CreateCommand())
                {
                    checkpointCmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE)";
                    await checkpointCmd.ExecuteNonQueryAsync();
                }

                await _connection.CloseAsync();
                _connection.Dispose();
                _connection = null;
            }

            // Wyczyść pooled connections i wymuś zamknięcie
            SqliteConnection.ClearAllPools();
            // The two collections around WaitForPendingFinalizers, followed by a 200 ms pause, let
            // any connection objects still waiting for finalization release their file handles
            // before the side files are deleted.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            await Task.Delay(200);

            // Usuń stare pliki WAL i SHM
            var walPath = _dbFile + "-wal";
            var shmPath = _dbFile + "-shm";

            try
            {
                // Deleting the side files is best effort; a failure is ignored and VACUUM still
                // runs.
                if (File.Exists(walPath)) File.Delete(walPath);
                if (File.Exists(shmPath)) File.Delete(shmPath);
            }
            catch { }

            // Otwórz nowe połączenie do VACUUM z DELETE mode (nie WAL!)
            await using var vacuumConn = new SqliteConnection(_connectionString);
            await vacuumConn.OpenAsync();

            // Przełącz na DELETE journal mode (nie WAL) - dzięki temu VACUUM zwolni miejsce
            await using var modeCmd = vacuumConn.CreateCommand();
            modeCmd.CommandText = "PRAGMA journal_mode = DELETE";
            await modeCmd.ExecuteNonQueryAsync();

            // Teraz VACUUM zadziała poprawnie
            await using var vacuumCmd = vacuumConn.CreateCommand();
            vacuumCmd.CommandText = "VACUUM";
            await vacuumCmd.ExecuteNonQueryAsync();

            // Przywróć WAL mode
            await using var walModeCmd = vacuumConn.CreateCommand();
            walModeCmd.CommandText = "PRAGMA journal_mode = WAL";
            await walModeCmd.ExecuteNonQueryAsync();

            await vacuumConn.CloseAsync();

            // Wyczyść pooled connections żeby nowe połączenia otworzyły się czysto
            SqliteConnection.ClearAllPools();
        }

        /// <summary>
        /// Usuwa pliki miniaturek i audio podglądów dla danego dysku.
        /// </summary>
        private static void DeleteDiskMediaFiles(long diskId)
        {
            // Thumbnails and audio previews live in per-disk subfolders named by the numeric id
            // under the fixed application folder; disk 7, for example, uses Thumbnails\7 and
            // AudioPreviews\7. This location does not follow a custom dbPath.
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Usuń miniaturki
            var thumbnailDir = Path.Combine(appDataPath, "DiskCatalog", "Thumbnails", diskId.ToString());
            if (Directory.Exists(thumbnailDir))
            {
                try
                {
                    // Recursive delete of the whole folder. Any error, such as a locked file, is
                    // swallowed, so the database deletion that already finished is not reported as
                    // a failure.
                    Directory.Delete(thumbnailDir, true);
                }
                catch { }
            }

            // Usuń audio podglądy
            var audioPreviewDir = Path.Combine(appDataPath, "DiskCatalog", "AudioPreviews", diskId.ToString());
            if (Directory.Exists(audioPreviewDir))
            {
                try
                {
                    Directory.Delete(audioPreviewDir, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Binds the thirteen columns shared by InsertDiskAsync and UpdateDiskAsync, so both
        /// statements must use exactly these parameter names. Null optional strings become DBNull
        /// and are stored as NULL. ScanDate is written in the "O" round-trip format that ReadDisk
        /// parses back, and MediaType is stored as its integer value.
        /// </summary>
        private static void AddDiskParameters(SqliteCommand cmd, Disk disk)
        {
            cmd.Parameters.AddWithValue("@name", disk.Name);
            cmd.Parameters.AddWithValue("@volume_label", disk.VolumeLabel ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@volume_serial", disk.VolumeSerial ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@original_path", disk.OriginalPath);
            cmd.Parameters.AddWithValue("@total_size", disk.TotalSize);
            cmd.Parameters.AddWithValue("@total_files", disk.TotalFiles);
            cmd.Parameters.AddWithValue("@total_folders", disk.TotalFolders);
            cmd.Parameters.AddWithValue("@scan_date", disk.ScanDate?.ToString("O") ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@scan_duration", disk.ScanDurationSeconds);
            cmd.Parameters.AddWithValue("@category", disk.Category ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@notes", disk.Notes ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@color", disk.Color ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@media_type", (int)disk.MediaType);
        }

        /// <summary>
        /// Maps one row of SELECT * FROM disks by column name, so column order does not matter.
        /// NULL text columns become null, except original_path, which becomes an empty string; a
        /// NULL scan_duration becomes 0. created_at and updated_at come from CURRENT_TIMESTAMP,
        /// which SQLite writes as UTC text with no zone, so DateTime.Parse returns them with
        /// unspecified kind.
        /// </summary>
        private static Disk ReadDisk(SqliteDataReader reader)
        {
            var disk = new Disk
            {
                Id = reader.GetInt64(reader.GetOrdinal("id")),
                Name = reader.GetString(reader.GetOrdinal("name")),
                VolumeLabel = reader.IsDBNull(reader.GetOrdinal("volume_label")) ? null : reader.GetString(reader.GetOrdinal("volume_label")),
                VolumeSerial = reader.IsDBNull(reader.GetOrdinal("volume_serial")) ? null : reader.GetString(reader.GetOrdinal("volume_serial")),
                OriginalPath = reader.IsDBNull(reader.GetOrdinal("original_path")) ? "" : reader.GetString(reader.GetOrdinal("original_path")),
                TotalSize = reader.GetInt64(reader.GetOrdinal("total_size")),
                TotalFiles = reader.GetInt32(reader.GetOrdinal("total_files")),
                TotalFolders = reader.GetInt32(reader.GetOrdinal("total_folders")),
                ScanDate = reader.IsDBNull(reader.GetOrdinal("scan_date")) ? null : DateTime.Parse(reader.GetString(reader.GetOrdinal("scan_date"))),
                ScanDurationSeconds = reader.IsDBNull(reader.GetOrdinal("scan_duration")) ? 0 : reader.GetInt32(reader.GetOrdinal("scan_duration")),
                Category = reader.IsDBNull(reader.GetOrdinal("category")) ? null : reader.GetString(reader.GetOrdinal("category")),
                Notes = reader.IsDBNull(reader.GetOrdinal("notes")) ? null : reader.GetString(reader.GetOrdinal("notes")),
                Color = reader.IsDBNull(reader.GetOrdinal("color")) ? null : reader.GetString(reader.GetOrdinal("color")),
                CreatedAt = DateTime.Parse(reader.GetString(reader.GetOrdinal("created_at"))),
                UpdatedAt = DateTime.Parse(reader.GetString(reader.GetOrdinal("updated_at")))
            };

            // Read media_type if available (may be missing in older schemas)
            try
            {
                // GetOrdinal throws when the row has no column of that name, and the empty catch
                // then leaves MediaType at its initial value. NULL maps to MediaType.Unknown; any
                // other integer is cast as it is, even one with no named enum member.
                var mediaTypeOrdinal = reader.GetOrdinal("media_type");
                disk.MediaType = reader.IsDBNull(mediaTypeOrdinal) ? MediaType.Unknown : (MediaType)reader.GetInt32(mediaTypeOrdinal);
            }
            catch
            {
            }

            return disk;
        }

        // File operations
        public async Task<List<FileEntry>> GetFilesAsync(long diskId, long? parentId = null)
        {
            // Lists one level of the tree: entries whose parent_id equals parentId, or root
            // entries when parentId is null. There are two query texts because parent_id = NULL
            // never matches in SQL, so the root case needs IS NULL and no @parent_id parameter.
            // is_folder DESC puts folders (1) before files (0), and each group is sorted by
            // filename.
            var files = new List<FileEntry>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = parentId.HasValue
                ? "SELECT * FROM files WHERE disk_id = @disk_id AND parent_id = @parent_id ORDER BY is_folder DESC, filename"
                : "SELECT * FROM files WHERE disk_id = @disk_id AND parent_id IS NULL ORDER BY is_folder DESC, filename";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            if (parentId.HasValue)
            {
                cmd.Parameters.AddWithValue("@parent_id", parentId.Value);
            }
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                files.Add(ReadFile(reader));
            }
            return files;
        }

        /// <summary>
        /// Pobiera wszystkie pliki (nie foldery) dla danego dysku.
        /// Używane do masowej analizy (np. Disk Health).
        /// </summary>
        public async Task<List<FileEntry>> GetAllFilesForDiskAsync(long diskId, bool filesOnly = true)
        {
            // Loads every matching row of the disk into memory at once. With filesOnly false,
            // folder rows are included too.
            var files = new List<FileEntry>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();

            cmd.CommandText = filesOnly
                ? "SELECT * FROM files WHERE disk_id = @disk_id AND is_folder = 0"
                : "SELECT * FROM files WHERE disk_id = @disk_id";
            cmd.Parameters.AddWithValue("@disk_id", diskId);

            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                files.Add(ReadFile(reader));
            }
            return files;
        }

        /// <summary>
        /// Sprawdza czy folder ma podfoldery lub pliki.
        /// </summary>
        public async Task<bool> HasChildrenAsync(long diskId, long parentId)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // EXISTS yields 1 or 0, which is why the result is compared with 1. The (disk_id,
            // parent_id) index lets SQLite stop at the first child it finds.
            cmd.CommandText = "SELECT EXISTS(SELECT 1 FROM files WHERE disk_id = @disk_id AND parent_id = @parent_id LIMIT 1)";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            cmd.Parameters.AddWithValue("@parent_id", parentId);

            var result = await cmd.ExecuteScalarAsync();
            return Convert.ToInt64(result) == 1;
        }

        /// <summary>
        /// Pobiera tylko foldery dla danego rodzica (do lazy loading tree).
        /// </summary>
        public async Task<List<FileEntry>> GetFoldersAsync(long diskId, long? parentId = null)
        {
            // Handles a null parent the same way as GetFilesAsync, limited to folder rows. A tree
            // can be filled one level at a time by calling it again with each folder's Id as
            // parentId.
            var folders = new List<FileEntry>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();

            cmd.CommandText = parentId.HasValue
                ? "SELECT * FROM files WHERE disk_id = @disk_id AND parent_id = @parent_id AND is_folder = 1 ORDER BY filename"
                : "SELECT * FROM files WHERE disk_id = @disk_id AND parent_id IS NULL AND is_folder = 1 ORDER BY filename";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            if (parentId.HasValue)
            {
                cmd.Parameters.AddWithValue("@parent_id", parentId.Value);
            }

            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                folders.Add(ReadFile(reader));
            }
            return folders;
        }

        /// <summary>
        /// Zlicza podfoldery w danym folderze (szybkie, bez ładowania danych).
        /// </summary>
        public async Task<int> GetSubfolderCountAsync(long diskId, long? parentId)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();

            cmd.CommandText = parentId.HasValue
                ? "SELECT COUNT(*) FROM files WHERE disk_id = @disk_id AND parent_id = @parent_id AND is_folder = 1"
                : "SELECT COUNT(*) FROM files WHERE disk_id = @disk_id AND parent_id IS NULL AND is_folder = 1";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            if (parentId.HasValue)
            {
                cmd.Parameters.AddWithValue("@parent_id", parentId.Value);
            }

            // COUNT(*) always returns one row, so the result is never null; an unknown folder or
            // disk gives 0.
            var result = await cmd.ExecuteScalarAsync();
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Inserts the whole sequence in one transaction on the shared connection. Either every row
        /// is committed, or any exception rolls the transaction back and is rethrown. One
        /// transaction also avoids a separate commit and disk sync for each row.
        /// </summary>
        public async Task InsertFilesAsync(IEnumerable<FileEntry> files)
        {
            var conn = GetConnection();
            await using var transaction = conn.BeginTransaction();
            try
            {
                await using var cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                // Each INSERT also fires the files_ai trigger, so every row is added to the
                // full-text index inside the same transaction.
                cmd.CommandText = @"
                INSERT INTO files (disk_id, parent_id, path, filename, extension, size, modified_date, created_date, is_folder, depth, file_hash, attributes, file_count, total_size)
                VALUES (@disk_id, @parent_id, @path, @filename, @extension, @size, @modified_date, @created_date, @is_folder, @depth, @file_hash, @attributes, @file_count, @total_size);
                SELECT last_insert_rowid();
            ";

                // The sequence is enumerated once, item by item, and each entry's Id is written
                // back before the next one is read. A lazily produced sequence can therefore give
                // a child a ParentId taken from a folder inserted earlier in the same call.
                foreach (var file in files)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@disk_id", file.DiskId);
                    cmd.Parameters.AddWithValue("@parent_id", file.ParentId ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@path", file.Path);
                    cmd.Parameters.AddWithValue("@filename", file.FileName);
                    cmd.Parameters.AddWithValue("@extension", file.Extension ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@size", file.Size);
                    // Dates are stored as "O" strings. ReadFile parses them, and the date filters
                    // in the search and duplicate methods compare against them as text.
                    cmd.Parameters.AddWithValue("@modified_date", file.ModifiedDate?.ToString("O") ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@created_date", file.CreatedDate?.ToString("O") ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@is_folder", file.IsFolder ? 1 : 0);
                    cmd.Parameters.AddWithValue("@depth", file.Depth);
                    cmd.Parameters.AddWithValue("@file_hash", file.FileHash ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@attributes", file.Attributes ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@file_count", file.FileCount);
                    cmd.Parameters.AddWithValue("@total_size", file.TotalSize);

                    var result = await cmd.ExecuteScalarAsync();
                    // last_insert_rowid() gives the id just assigned on this connection, and it is
                    // copied back onto the caller's object.
                    file.Id = Convert.ToInt64(result);
                }

                await transaction.CommitAsync();
            }
            catch
            {
                await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Deletes the disk's files whose id lies in the range (afterFileId, upToFileId]. The
        /// defaults 0 and long.MaxValue cover every positive id, meaning all files of the disk.
        /// Given an id from GetMaxFileIdAsync, such as 5000, upToFileId 5000 removes the rows that
        /// existed up to it and afterFileId 5000 removes only rows added later. No transaction is
        /// opened here, and each deleted row fires the FTS delete trigger.
        /// </summary>
        public async Task DeleteFilesForDiskAsync(long diskId, long afterFileId = 0, long upToFileId = long.MaxValue)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM files WHERE disk_id = @disk_id AND id > @after_id AND id <= @up_to_id";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            cmd.Parameters.AddWithValue("@after_id", afterFileId);
            cmd.Parameters.AddWithValue("@up_to_id", upToFileId);
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Największe id w tabeli plików: pliki dodane później mają większe.
        /// </summary>
        public async Task<long> GetMaxFileIdAsync()
        {
            // id is AUTOINCREMENT, so SQLite never reuses a value and a new row always gets a
            // larger id than any earlier one; that is what makes the id ranges in
            // DeleteFilesForDiskAsync meaningful. IFNULL turns the NULL from an empty table into
            // 0.
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT IFNULL(MAX(id), 0) FROM files";
            return Convert.ToInt64(await cmd.ExecuteScalarAsync());
        }

        /// <summary>
        /// Zapisuje statystyki folderu (file_count i total_size) do bazy danych.
        /// </summary>
        public async Task UpdateFolderStatsAsync(long folderId, int fileCount, long totalSize)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // Because this UPDATE touches the files table, the files_au trigger also re-indexes
            // that row's filename and path in files_fts.
            cmd.CommandText = "UPDATE files SET file_count = @file_count, total_size = @total_size WHERE id = @id";
            cmd.Parameters.AddWithValue("@id", folderId);
            cmd.Parameters.AddWithValue("@file_count", fileCount);
            cmd.Parameters.AddWithValue("@total_size", totalSize);
            await cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Maps a files row by column name, so results carrying extra columns, such as disk_name in
        /// SearchAsync, still read correctly. Nullable columns become null, dates go through
        /// DateTime.Parse, and is_folder counts as a folder only when it is exactly 1.
        /// </summary>
        private static FileEntry ReadFile(SqliteDataReader reader)
        {
            var file = new FileEntry
            {
                Id = reader.GetInt64(reader.GetOrdinal("id")),
                DiskId = reader.GetInt64(reader.GetOrdinal("disk_id")),
                ParentId = reader.IsDBNull(reader.GetOrdinal("parent_id")) ? null : reader.GetInt64(reader.GetOrdinal("parent_id")),
                Path = reader.GetString(reader.GetOrdinal("path")),
                FileName = reader.GetString(reader.GetOrdinal("filename")),
                Extension = reader.IsDBNull(reader.GetOrdinal("extension")) ? null : reader.GetString(reader.GetOrdinal("extension")),
                Size = reader.GetInt64(reader.GetOrdinal("size")),
                ModifiedDate = reader.IsDBNull(reader.GetOrdinal("modified_date")) ? null : DateTime.Parse(reader.GetString(reader.GetOrdinal("modified_date"))),
                CreatedDate = reader.IsDBNull(reader.GetOrdinal("created_date")) ? null : DateTime.Parse(reader.GetString(reader.GetOrdinal("created_date"))),
                IsFolder = reader.GetInt32(reader.GetOrdinal("is_folder")) == 1,
                Depth = reader.GetInt32(reader.GetOrdinal("depth")),
                FileHash = reader.IsDBNull(reader.GetOrdinal("file_hash")) ? null : reader.GetString(reader.GetOrdinal("file_hash")),
                Attributes = reader.IsDBNull(reader.GetOrdinal("attributes")) ? null : reader.GetString(reader.GetOrdinal("attributes"))
            };

            // Odczytaj file_count i total_size jeśli istnieją
            try
            {
                // Both ordinals are looked up before either value is assigned. If one column is
                // missing, GetOrdinal throws and FileCount and TotalSize both keep their initial
                // values.
                var fileCountOrdinal = reader.GetOrdinal("file_count");
                var totalSizeOrdinal = reader.GetOrdinal("total_size");
                file.FileCount = reader.IsDBNull(fileCountOrdinal) ? 0 : reader.GetInt32(fileCountOrdinal);
                file.TotalSize = reader.IsDBNull(totalSizeOrdinal) ? 0 : reader.GetInt64(totalSizeOrdinal);
            }
            catch
            {
                // Kolumny mogą nie istnieć w starszych wersjach
            }

            return file;
        }

        public async Task<FileEntry?> GetFileByPathAsync(long diskId, string path)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // Paths are compared exactly, with '=' and binary collation. LIMIT 1 returns the first
            // match when several rows of the disk share a path, and the method returns null when
            // none do.
            cmd.CommandText = "SELECT * FROM files WHERE disk_id = @disk_id AND path = @path LIMIT 1";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            cmd.Parameters.AddWithValue("@path", path);
            await using var reader = await cmd.ExecuteReaderAsync();

            if (await reader.ReadAsync())
            {
                return ReadFile(reader);
            }
            return null;
        }

        public async Task<FileEntry?> GetFileByIdAsync(long fileId)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // Returns null for an unknown id; the id is the primary key, so LIMIT 1 never drops a
            // second match.
            cmd.CommandText = "SELECT * FROM files WHERE id = @id LIMIT 1";
            cmd.Parameters.AddWithValue("@id", fileId);
            await using var reader = await cmd.ExecuteReaderAsync();

            if (await reader.ReadAsync())
            {
                return ReadFile(reader);
            }
            return null;
        }

        // Search operations
        public async Task<List<SearchResult>> SearchAsync(string query, long? diskId = null, int limit = 1000)
        {
            // Full-text search over file names and paths through files_fts, joined back to files
            // and disks. Results are ordered by the FTS5 rank, where a smaller value means a
            // better match, and cut off after limit rows. The disk filter sits in the same WHERE
            // clause as MATCH.
            var results = new List<SearchResult>();
            var conn = GetConnection();

            // Use FTS5 search
            var ftsQuery = EscapeFtsQuery(query);

            await using var cmd = conn.CreateCommand();
            cmd.CommandText = diskId.HasValue
                ? @"
                SELECT f.*, d.name as disk_name
                FROM files_fts fts
                JOIN files f ON fts.rowid = f.id
                JOIN disks d ON f.disk_id = d.id
                WHERE files_fts MATCH @query AND f.disk_id = @disk_id
                ORDER BY rank
                LIMIT @limit
            "
                : @"
                SELECT f.*, d.name as disk_name
                FROM files_fts fts
                JOIN files f ON fts.rowid = f.id
                JOIN disks d ON f.disk_id = d.id
                WHERE files_fts MATCH @query
                ORDER BY rank
                LIMIT @limit
            ";

            // The escaped query is bound as a parameter, so its quotes are parsed by FTS5 and not
            // by SQL.
            cmd.Parameters.AddWithValue("@query", ftsQuery);
            cmd.Parameters.AddWithValue("@limit", limit);
            if (diskId.HasValue)
                cmd.Parameters.AddWithValue("@disk_id", diskId.Value);

            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                var file = ReadFile(reader);
                // disk_name comes from the join alias. ReadFile does not read it, so it is read
                // here and copied onto both the FileEntry and the SearchResult.
                file.DiskName = reader.GetString(reader.GetOrdinal("disk_name"));
                results.Add(new SearchResult
                {
                    File = file,
                    DiskName = file.DiskName
                });
            }

            return results;
        }

        /// <summary>
        /// Turns each space-separated word into a quoted FTS5 prefix term and joins the terms with
        /// spaces, which FTS5 treats as AND. holiday photo becomes "holiday"* "photo"*, and ab"c
        /// becomes "ab""c"* because a quote inside an FTS5 string is doubled. Quoting makes
        /// characters such as - or : plain text rather than operators. Only the space character
        /// splits words, and a query made only of spaces yields an empty string.
        /// </summary>
        private static string EscapeFtsQuery(string query)
        {
            // Simple escape for FTS5
            var words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", words.Select(w => $"\"{w.Replace("\"", "\"\"")}\"*"));
        }

        // Duplicates
        public async Task<List<DuplicateGroup>> FindDuplicatesAsync(List<long>? diskIds = null, string? pathPrefix = null, int maxResults = 500)
        {
            // Finds likely duplicates by equal filename and size, not by content or hash. Step one
            // groups files under the filters and keeps names with more than one copy; step two
            // fetches every location of each candidate. Folders and zero-byte files are excluded.
            // maxResults caps the number of candidate groups, not the number of files.
            var groups = new List<DuplicateGroup>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();

            // The disk ids are written into the SQL text as a comma list, so ids [1, 4] give IN
            // (1,4). A null or empty list adds no condition, meaning all disks.
            var diskFilter = diskIds != null && diskIds.Count > 0
                ? $"AND f.disk_id IN ({string.Join(",", diskIds)})"
                : "";

            // The prefix matches the folder itself or anything below it. With prefix D:\Photos,
            // @pathPrefix matches D:\Photos exactly and @pathPrefixSub (D:\Photos\%) matches
            // D:\Photos\a.jpg, while D:\Photos2\a.jpg matches neither. SQLite's LIKE ignores case
            // for ASCII letters.
            var pathFilter = !string.IsNullOrEmpty(pathPrefix)
                ? "AND (f.path LIKE @pathPrefix OR f.path LIKE @pathPrefixSub)"
                : "";

            // Candidates are ordered by the space that removing the extra copies would free, size
            // × (count − 1). Three copies of a 100 MB file rank at 200 MB, above two copies of a
            // 150 MB file at 150 MB. HAVING cnt > 1 drops names that appear only once.
            cmd.CommandText = $@"
            SELECT f.filename, f.size, COUNT(*) as cnt
            FROM files f
            WHERE f.is_folder = 0 AND f.size > 0 {diskFilter} {pathFilter}
            GROUP BY f.filename, f.size
            HAVING cnt > 1
            ORDER BY (f.size * (COUNT(*) - 1)) DESC
            LIMIT @maxResults
        ";

            cmd.Parameters.AddWithValue("@maxResults", maxResults);
            if (!string.IsNullOrEmpty(pathPrefix))
            {
                cmd.Parameters.AddWithValue("@pathPrefix", pathPrefix);
                cmd.Parameters.AddWithValue("@pathPrefixSub", pathPrefix + "\\%");
            }

            // Candidates are collected into a list, and the reader is closed before the loop,
            // because the same command then runs one query per candidate.
            var duplicateCandidates = new List<(string filename, long size)>();

            await using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    duplicateCandidates.Add((reader.GetString(0), reader.GetInt64(1)));
                }
            }

            foreach (var (fileName, size) in duplicateCandidates)
            {
                // The location query repeats the disk and path filters, so the listed locations
                // match what was counted. The disk name comes from the join with disks.
                cmd.CommandText = $@"
                SELECT f.path, f.modified_date, d.name as disk_name, f.disk_id
                FROM files f
                JOIN disks d ON f.disk_id = d.id
                WHERE f.filename = @filename AND f.size = @size AND f.is_folder = 0 {diskFilter} {pathFilter}
            ";

                // Clearing removes @maxResults and the previous candidate's values; filename, size
                // and the path parameters are then bound again for this candidate.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@filename", fileName);
                cmd.Parameters.AddWithValue("@size", size);
                if (!string.IsNullOrEmpty(pathPrefix))
                {
                    cmd.Parameters.AddWithValue("@pathPrefix", pathPrefix);
                    cmd.Parameters.AddWithValue("@pathPrefixSub", pathPrefix + "\\%");
                }

                var files = new List<DuplicateFile>();
                await using (var reader = await cmd.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        files.Add(new DuplicateFile
                        {
                            Path = reader.GetString(0),
                            ModifiedDate = reader.IsDBNull(1) ? null : DateTime.Parse(reader.GetString(1)),
                            DiskName = reader.GetString(2),
                            DiskId = reader.GetInt64(3)
                        });
                    }
                }

                // A group is kept only when at least two locations come back, so a candidate that
                // returns a single row is dropped.
                if (files.Count > 1)
                {
                    groups.Add(new DuplicateGroup
                    {
                        FileName = fileName,
                        Size = size,
                        Files = files
                    });
                }
            }

            return groups;
        }

        /// <summary>
        /// Duplikaty z zaawansowanymi filtrami i raportowaniem postępu.
        /// </summary>
        public async Task<List<DuplicateGroup>> FindDuplicatesWithFiltersAsync(
            Views.DuplicateSearchFilters filters,
            Action<Views.DuplicateSearchProgress>? onProgress = null)
        {
            // Runs the same two-step filename-and-size search as FindDuplicatesAsync, with more
            // filters and no cap on results. Progress is reported at fixed points: 20 before the
            // grouping query, 50 after it, 50 to 95 while locations are fetched, and 100 at the
            // end. When onProgress is null, no progress is reported.
            var groups = new List<DuplicateGroup>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();

            // Zbuduj WHERE clause z filtrów
            var whereConditions = new List<string>
            {
                "f.is_folder = 0",
                "f.size > 0"
            };

            if (filters.DiskIds != null && filters.DiskIds.Count > 0)
            {
                // Disk ids go into the SQL text as a comma list; a null or empty list means all
                // disks.
                whereConditions.Add($"f.disk_id IN ({string.Join(",", filters.DiskIds)})");
            }

            if (!string.IsNullOrEmpty(filters.NameContains))
            {
                // NameContains is bound later as the pattern %text%, so it matches the text
                // anywhere in the file name.
                whereConditions.Add("f.filename LIKE @nameFilter");
            }

            if (filters.MinSize.HasValue)
            {
                whereConditions.Add("f.size >= @minSize");
            }

            if (filters.MaxSize.HasValue)
            {
                whereConditions.Add("f.size <= @maxSize");
            }

            if (filters.DateFrom.HasValue)
            {
                // modified_date is compared as text with the "O" string of the bound day, and the
                // year-first layout of both strings makes text order follow date order.
                whereConditions.Add("f.modified_date >= @dateFrom");
            }

            if (filters.DateTo.HasValue)
            {
                whereConditions.Add("f.modified_date < @dateTo");
            }

            if (!string.IsNullOrEmpty(filters.FileType))
            {
                // An unknown FileType gives no extensions and adds no condition, so that filter is
                // dropped rather than matching nothing. Known lists are lowercase with a leading
                // dot, hence LOWER(f.extension) on the column side; each value is quoted into the
                // SQL from the fixed table in GetExtensionsForType.
                var extensions = GetExtensionsForType(filters.FileType);
                if (extensions.Length > 0)
                {
                    var extConditions = string.Join(",", extensions.Select(e => $"'{e}'"));
                    whereConditions.Add($"LOWER(f.extension) IN ({extConditions})");
                }
            }

            // Conditions are joined with AND. The list always starts with the folder and zero-size
            // exclusions, so the clause is never empty.
            var whereClause = string.Join(" AND ", whereConditions);

            // Krok 1: Znajdź kandydatów na duplikaty
            onProgress?.Invoke(new Views.DuplicateSearchProgress
            {
                Stage = "Szukanie duplikatów...",
                Details = "Analizowanie plików w bazie danych",
                Percentage = 20
            });

            cmd.CommandText = $@"
            SELECT f.filename, f.size, COUNT(*) as cnt
            FROM files f
            WHERE {whereClause}
            GROUP BY f.filename, f.size
            HAVING cnt > 1
            ORDER BY (f.size * (COUNT(*) - 1)) DESC
        ";

            if (!string.IsNullOrEmpty(filters.NameContains))
                cmd.Parameters.AddWithValue("@nameFilter", $"%{filters.NameContains}%");
            if (filters.MinSize.HasValue)
                cmd.Parameters.AddWithValue("@minSize", filters.MinSize.Value);
            if (filters.MaxSize.HasValue)
                cmd.Parameters.AddWithValue("@maxSize", filters.MaxSize.Value);
            // The from-date is cut to midnight, so the whole starting day is included.
            if (filters.DateFrom.HasValue)
                cmd.Parameters.AddWithValue("@dateFrom", filters.DateFrom.Value.Date.ToString("O"));
            if (filters.DateTo.HasValue)
                cmd.Parameters.AddWithValue("@dateTo", filters.DateTo.Value.Date.AddDays(1).ToString("O")); // modified_date is stored with "O"; "date to" takes in its whole day

            var duplicateCandidates = new List<(string filename, long size)>();

            await using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    duplicateCandidates.Add((reader.GetString(0), reader.GetInt64(1)));
                }
            }

            // The 50-percent report is sent after the candidate reader has closed and carries the
            // number of candidate groups found.
            onProgress?.Invoke(new Views.DuplicateSearchProgress
            {
                Stage = "Pobieranie lokalizacji...",
                Details = $"Znaleziono {duplicateCandidates.Count:N0} grup duplikatów",
                Percentage = 50
            });

            // Krok 2: Dla każdego kandydata pobierz wszystkie lokalizacje
            int totalCandidates = duplicateCandidates.Count;
            int processed = 0;

            foreach (var (fileName, size) in duplicateCandidates)
            {
                // The per-candidate query adds the disk and date conditions again, so the listed
                // locations come from the same disks and the same date window as the count.
                cmd.CommandText = $@"
                SELECT f.path, f.modified_date, d.name as disk_name, f.disk_id
                FROM files f
                JOIN disks d ON f.disk_id = d.id
                WHERE f.filename = @filename AND f.size = @size AND f.is_folder = 0
                {(filters.DiskIds != null && filters.DiskIds.Count > 0 ? $"AND f.disk_id IN ({string.Join(",", filters.DiskIds)})" : "")}
                {(filters.DateFrom.HasValue ? "AND f.modified_date >= @dateFrom" : "")}
                {(filters.DateTo.HasValue ? "AND f.modified_date < @dateTo" : "")}
            ";

                // Clearing drops every filter parameter, so only the ones this per-candidate query
                // uses are bound again.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@filename", fileName);
                cmd.Parameters.AddWithValue("@size", size);
                if (filters.DateFrom.HasValue)
                    cmd.Parameters.AddWithValue("@dateFrom", filters.DateFrom.Value.Date.ToString("O"));
                if (filters.DateTo.HasValue)
                    cmd.Parameters.AddWithValue("@dateTo", filters.DateTo.Value.Date.AddDays(1).ToString("O"));

                var files = new List<DuplicateFile>();
                await using (var reader = await cmd.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        files.Add(new DuplicateFile
                        {
                            Path = reader.GetString(0),
                            ModifiedDate = reader.IsDBNull(1) ? null : DateTime.Parse(reader.GetString(1)),
                            DiskName = reader.GetString(2),
                            DiskId = reader.GetInt64(3)
                        });
                    }
                }

                if (files.Count > 1)
                {
                    groups.Add(new DuplicateGroup
                    {
                        FileName = fileName,
                        Size = size,
                        Files = files
                    });
                }

                processed++;
                // Progress is reported every 50 groups and on the last one, spread across 50 to
                // 95. After 100 of 200 groups, 50 + (int)(45.0 × 100 / 200) = 72. With no
                // candidates the loop never runs, so the division never sees a zero
                // totalCandidates.
                if (processed % 50 == 0 || processed == totalCandidates)
                {
                    var percentage = 50 + (int)(45.0 * processed / totalCandidates);
                    onProgress?.Invoke(new Views.DuplicateSearchProgress
                    {
                        Stage = "Pobieranie lokalizacji...",
                        Details = $"Przetworzono {processed:N0} z {totalCandidates:N0} grup",
                        Percentage = percentage
                    });
                }
            }

            // Sent once the loop ends, with the number of groups that had at least two locations.
            onProgress?.Invoke(new Views.DuplicateSearchProgress
            {
                Stage = "Zakończono",
                Details = $"Znaleziono {groups.Count:N0} grup duplikatów",
                Percentage = 100
            });

            return groups;
        }

        /// <summary>
        /// Pomocnicza metoda do zwracania rozszerzeń dla typu pliku.
        /// </summary>
        private static string[] GetExtensionsForType(string fileType)
        {
            // The type name is matched without regard to case. The returned extensions are
            // compared with LOWER(f.extension), so they must stay lowercase and keep the dot.
            return fileType.ToLowerInvariant() switch
            {
                "image" => new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".svg", ".ico", ".raw", ".cr2", ".nef", ".arw", ".tiff", ".tif", ".psd" },
                "video" => new[] { ".mp4", ".avi", ".mkv", ".mov", ".wmv", ".flv", ".webm", ".m4v", ".mpeg", ".mpg", ".3gp" },
                "audio" => new[] { ".mp3", ".wav", ".flac", ".aac", ".ogg", ".m4a", ".wma", ".opus", ".aiff" },
                "document" => new[] { ".pdf", ".doc", ".docx", ".odt", ".rtf", ".txt", ".md", ".xls", ".xlsx", ".csv", ".ppt", ".pptx" },
                "archive" => new[] { ".zip", ".rar", ".7z", ".tar", ".gz", ".bz2", ".xz", ".cab" },
                "code" => new[] { ".py", ".js", ".ts", ".html", ".css", ".java", ".cpp", ".c", ".h", ".cs", ".json", ".xml", ".yaml", ".yml", ".sql", ".php", ".rb", ".go", ".rs", ".swift" },
                "executable" => new[] { ".exe", ".msi", ".bat", ".cmd", ".ps1", ".sh", ".com", ".dll" },
                _ => Array.Empty<string>()
            };
        }

        // Statistics
        public async Task<DiskStatistics> GetStatisticsAsync(long diskId)
        {
            var stats = new DiskStatistics();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();

            // Basic stats
            cmd.CommandText = @"
            SELECT
                SUM(CASE WHEN is_folder = 0 THEN size ELSE 0 END) as total_size,
                SUM(CASE WHEN is_folder = 0 THEN 1 ELSE 0 END) as total_files,
                SUM(CASE WHEN is_folder = 1 THEN 1 ELSE 0 END) as total_folders,
                MIN(modified_date) as oldest,
                MAX(modified_date) as newest
            FROM files
            WHERE disk_id = @disk_id
        ";
            // Builds one disk's statistics from five queries on a single command: totals and date
            // range, top extensions, largest files, largest folders, and a per-extension breakdown
            // folded into file types with size shares. @disk_id is added once and stays on the
            // command, so every later query reuses it without clearing parameters.
            cmd.Parameters.AddWithValue("@disk_id", diskId);

            await using (var reader = await cmd.ExecuteReaderAsync())
            {
                if (await reader.ReadAsync())
                {
                    // SUM, MIN and MAX return NULL when the disk has no rows, so each value falls
                    // back to 0 or null instead of throwing.
                    stats.TotalSize = reader.IsDBNull(0) ? 0 : reader.GetInt64(0);
                    stats.TotalFiles = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
                    stats.TotalFolders = reader.IsDBNull(2) ? 0 : reader.GetInt32(2);
                    // MIN and MAX compare the stored date strings as text, and the results are
                    // parsed back into dates.
                    stats.OldestFile = reader.IsDBNull(3) ? null : DateTime.Parse(reader.GetString(3));
                    stats.NewestFile = reader.IsDBNull(4) ? null : DateTime.Parse(reader.GetString(4));
                }
            }

            // Extension stats
            cmd.CommandText = @"
            SELECT extension, COUNT(*) as count, SUM(size) as total_size
            FROM files
            WHERE disk_id = @disk_id AND is_folder = 0 AND extension IS NOT NULL AND extension != ''
            GROUP BY extension
            ORDER BY total_size DESC
            LIMIT 20
        ";

            // Keeps at most 20 extensions, ranked by total bytes. Files with no extension are left
            // out here but are counted in the type breakdown below.
            await using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    stats.TopExtensions.Add(new ExtensionStats
                    {
                        Extension = reader.GetString(0),
                        FileCount = reader.GetInt32(1),
                        TotalSize = reader.GetInt64(2)
                    });
                }
            }

            // Largest files
            cmd.CommandText = @"
            SELECT * FROM files
            WHERE disk_id = @disk_id AND is_folder = 0
            ORDER BY size DESC
            LIMIT 20
        ";

            // The twenty largest files by their own size, each read through ReadFile.
            await using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    stats.LargestFiles.Add(ReadFile(reader));
                }
            }

            // Largest folders (by accumulated size)
            cmd.CommandText = @"
            SELECT path, filename, COALESCE(total_size, 0), COALESCE(file_count, 0)
            FROM files
            WHERE disk_id = @disk_id AND is_folder = 1 AND total_size > 0
            ORDER BY total_size DESC
            LIMIT 10
        ";

            // A folder appears only after its total_size has been stored, for example by
            // UpdateFolderStatsAsync; rows still at the default 0 are excluded by total_size > 0.
            await using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    stats.LargestFolders.Add(new FolderStats
                    {
                        Path = reader.IsDBNull(0) ? "" : reader.GetString(0),
                        Name = reader.IsDBNull(1) ? "" : reader.GetString(1),
                        TotalSize = reader.IsDBNull(2) ? 0 : reader.GetInt64(2),
                        FileCount = reader.IsDBNull(3) ? 0 : reader.GetInt32(3)
                    });
                }
            }

            // File type breakdown
            cmd.CommandText = @"
            SELECT extension, COUNT(*) as count, COALESCE(SUM(size), 0) as total_size
            FROM files
            WHERE disk_id = @disk_id AND is_folder = 0
            GROUP BY extension
        ";

            var extensionStats = new Dictionary<string, (int count, long size)>();
            await using (var reader = await cmd.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // A NULL extension is grouped under the empty string, which is what
                    // FileTypeHelper.GetFileType receives for files with no extension.
                    var ext = reader.IsDBNull(0) ? "" : reader.GetString(0);
                    var count = reader.GetInt32(1);
                    var size = reader.IsDBNull(2) ? 0 : reader.GetInt64(2);
                    extensionStats[ext.ToLowerInvariant()] = (count, size);
                }
            }

            // Group by FileType
            foreach (var kvp in extensionStats)
            {
                // Several extensions can map to one FileType, so counts and sizes are added into
                // the bucket created the first time that type appears.
                var fileType = FileTypeHelper.GetFileType(kvp.Key);
                if (!stats.FileTypeStats.ContainsKey(fileType))
                {
                    stats.FileTypeStats[fileType] = new TypeStats { Type = fileType };
                }
                stats.FileTypeStats[fileType].FileCount += kvp.Value.count;
                stats.FileTypeStats[fileType].TotalSize += kvp.Value.size;
            }

            // Calculate percentages
            var totalSize = stats.FileTypeStats.Values.Sum(t => t.TotalSize);
            foreach (var type in stats.FileTypeStats.Values)
            {
                // Each type's share of the summed size, in percent: 300 bytes of images and 700
                // bytes of video give 30 and 70. When every file has size 0, the total is 0 and
                // each share is set to 0 instead of dividing by zero.
                type.Percentage = totalSize > 0 ? (double)type.TotalSize / totalSize * 100 : 0;
            }

            return stats;
        }

        // Settings
        public async Task<string?> GetSettingAsync(string key)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT value FROM settings WHERE key = @key";
            cmd.Parameters.AddWithValue("@key", key);
            var result = await cmd.ExecuteScalarAsync();
            // A missing key returns null. ExecuteScalar gives null when there is no row, and as
            // string also turns a stored NULL into null.
            return result as string;
        }

        public async Task SetSettingAsync(string key, string value)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // Upsert on the primary key: a new key is inserted, and an existing key has its value
            // replaced.
            cmd.CommandText = @"
            INSERT INTO settings (key, value) VALUES (@key, @value)
            ON CONFLICT(key) DO UPDATE SET value = @value
        ";
            cmd.Parameters.AddWithValue("@key", key);
            cmd.Parameters.AddWithValue("@value", value);
            await cmd.ExecuteNonQueryAsync();
        }

        // Categories
        public async Task<List<Category>> GetCategoriesAsync()
        {
            var categories = new List<Category>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT * FROM categories ORDER BY name";
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // Columns are read by position. This relies on SELECT * returning id, name, color
                // and icon in CREATE TABLE order, so a column added in the middle of that table
                // would shift these ordinals.
                categories.Add(new Category
                {
                    Id = reader.GetInt64(0),
                    Name = reader.GetString(1),
                    Color = reader.IsDBNull(2) ? null : reader.GetString(2),
                    Icon = reader.IsDBNull(3) ? null : reader.GetString(3)
                });
            }
            return categories;
        }

        // ==================== TAGS ====================

        public async Task<List<Tag>> GetAllTagsAsync()
        {
            var tags = new List<Tag>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // file_count is a correlated subquery that counts file_tags rows for each tag, so a
            // tag on no file reports 0. A NULL color falls back to the same value as the column
            // default.
            cmd.CommandText = @"
            SELECT t.id, t.name, t.color, t.icon,
                   (SELECT COUNT(*) FROM file_tags ft WHERE ft.tag_id = t.id) as file_count
            FROM tags t
            ORDER BY t.name";
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                tags.Add(new Tag
                {
                    Id = reader.GetInt64(0),
                    Name = reader.GetString(1),
                    Color = reader.IsDBNull(2) ? "#2196F3" : reader.GetString(2),
                    Icon = reader.IsDBNull(3) ? null : reader.GetString(3),
                    FileCount = reader.GetInt32(4)
                });
            }
            return tags;
        }

        public async Task<long> CreateTagAsync(Tag tag)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // Returns the new tag's id without setting tag.Id. A name already in use breaks the
            // UNIQUE constraint and makes the call throw.
            cmd.CommandText = @"
            INSERT INTO tags (name, color, icon) VALUES (@name, @color, @icon);
            SELECT last_insert_rowid();
        ";
            cmd.Parameters.AddWithValue("@name", tag.Name);
            cmd.Parameters.AddWithValue("@color", tag.Color);
            cmd.Parameters.AddWithValue("@icon", tag.Icon ?? (object)DBNull.Value);
            var result = await cmd.ExecuteScalarAsync();
            return Convert.ToInt64(result);
        }

        public async Task DeleteTagAsync(long tagId)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM tags WHERE id = @id";
            cmd.Parameters.AddWithValue("@id", tagId);
            await cmd.ExecuteNonQueryAsync();
        }

        public async Task AddTagToFileAsync(long fileId, long tagId)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // INSERT OR IGNORE together with the (file_id, tag_id) primary key turns adding the
            // same tag twice into a no-op instead of an error.
            cmd.CommandText = "INSERT OR IGNORE INTO file_tags (file_id, tag_id) VALUES (@file_id, @tag_id)";
            cmd.Parameters.AddWithValue("@file_id", fileId);
            cmd.Parameters.AddWithValue("@tag_id", tagId);
            await cmd.ExecuteNonQueryAsync();
        }

        public async Task RemoveTagFromFileAsync(long fileId, long tagId)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // Removing a pair that is not present changes nothing and does not throw.
            cmd.CommandText = "DELETE FROM file_tags WHERE file_id = @file_id AND tag_id = @tag_id";
            cmd.Parameters.AddWithValue("@file_id", fileId);
            cmd.Parameters.AddWithValue("@tag_id", tagId);
            await cmd.ExecuteNonQueryAsync();
        }

        public async Task<List<Tag>> GetTagsForFileAsync(long fileId)
        {
            var tags = new List<Tag>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // t.* is read by position, in the tags table's column order id, name, color, icon.
            cmd.CommandText = @"
            SELECT t.* FROM tags t
            JOIN file_tags ft ON t.id = ft.tag_id
            WHERE ft.file_id = @file_id
            ORDER BY t.name";
            cmd.Parameters.AddWithValue("@file_id", fileId);
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                tags.Add(new Tag
                {
                    Id = reader.GetInt64(0),
                    Name = reader.GetString(1),
                    Color = reader.IsDBNull(2) ? "#2196F3" : reader.GetString(2),
                    Icon = reader.IsDBNull(3) ? null : reader.GetString(3)
                });
            }
            return tags;
        }

        public async Task<List<FileEntry>> GetFilesByTagAsync(long tagId, long? diskId = null)
        {
            var files = new List<FileEntry>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();

            // The disk condition is a fixed text fragment with a bound parameter, added only when
            // diskId has a value; without it, matches from every disk are returned.
            var diskFilter = diskId.HasValue ? " AND f.disk_id = @disk_id" : "";

            cmd.CommandText = $@"
            SELECT f.* FROM files f
            JOIN file_tags ft ON f.id = ft.file_id
            WHERE ft.tag_id = @tag_id {diskFilter}
            ORDER BY f.filename";
            cmd.Parameters.AddWithValue("@tag_id", tagId);
            if (diskId.HasValue)
                cmd.Parameters.AddWithValue("@disk_id", diskId.Value);
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                files.Add(ReadFile(reader));
            }
            return files;
        }

        public async Task EnsureDefaultTagsAsync()
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM tags";
            // Defaults are seeded only when the tags table is empty, each through CreateTagAsync
            // as a separate insert with no transaction. If one fails midway, the tags already
            // inserted stay, and the next call sees a non-empty table and adds none.
            var count = Convert.ToInt64(await cmd.ExecuteScalarAsync());
            if (count == 0)
            {
                foreach (var tag in Tag.GetDefaultTags())
                {
                    await CreateTagAsync(tag);
                }
            }
        }

        // ==================== FOLDER NOTES ====================

        public async Task<FolderNote?> GetFolderNoteAsync(long fileId)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT * FROM folder_notes WHERE file_id = @file_id";
            cmd.Parameters.AddWithValue("@file_id", fileId);
            await using var reader = await cmd.ExecuteReaderAsync();

            if (await reader.ReadAsync())
            {
                // Read by position in folder_notes column order. The two timestamps are
                // CURRENT_TIMESTAMP text in UTC.
                return new FolderNote
                {
                    Id = reader.GetInt64(0),
                    FileId = reader.GetInt64(1),
                    Note = reader.GetString(2),
                    CreatedAt = DateTime.Parse(reader.GetString(3)),
                    UpdatedAt = DateTime.Parse(reader.GetString(4))
                };
            }
            return null;
        }

        public async Task SetFolderNoteAsync(long fileId, string note)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // A null, empty or whitespace-only note deletes the row instead of storing it, so
            // clearing the text removes the note.
            if (string.IsNullOrWhiteSpace(note))
            {
                cmd.CommandText = "DELETE FROM folder_notes WHERE file_id = @file_id";
                cmd.Parameters.AddWithValue("@file_id", fileId);
            }
            else
            {
                // file_id is UNIQUE and serves as the conflict target. A second note for the same
                // folder replaces the text and refreshes updated_at, while created_at keeps its
                // value.
                cmd.CommandText = @"
                INSERT INTO folder_notes (file_id, note) VALUES (@file_id, @note)
                ON CONFLICT(file_id) DO UPDATE SET note = @note, updated_at = CURRENT_TIMESTAMP
            ";
                cmd.Parameters.AddWithValue("@file_id", fileId);
                cmd.Parameters.AddWithValue("@note", note);
            }
            await cmd.ExecuteNonQueryAsync();
        }

        public async Task<Dictionary<long, string>> GetAllFolderNotesForDiskAsync(long diskId)
        {
            var notes = new Dictionary<long, string>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // The join with files limits the notes to this disk's entries; the result maps each
            // file id to its note text.
            cmd.CommandText = @"
            SELECT fn.file_id, fn.note FROM folder_notes fn
            JOIN files f ON fn.file_id = f.id
            WHERE f.disk_id = @disk_id";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                notes[reader.GetInt64(0)] = reader.GetString(1);
            }
            return notes;
        }

        // ==================== SCAN HISTORY ====================

        public async Task<long> SaveScanHistoryAsync(long diskId, int totalFiles, int totalFolders, long totalSize, int durationSeconds)
        {
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = @"
            INSERT INTO scan_history (disk_id, scan_date, total_files, total_folders, total_size, duration_seconds)
            VALUES (@disk_id, @scan_date, @total_files, @total_folders, @total_size, @duration_seconds);
            SELECT last_insert_rowid();
        ";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            // scan_date is local time in "O" format, including its offset. The id returned is the
            // key that SaveScanChangesAsync expects as scanHistoryId.
            cmd.Parameters.AddWithValue("@scan_date", DateTime.Now.ToString("O"));
            cmd.Parameters.AddWithValue("@total_files", totalFiles);
            cmd.Parameters.AddWithValue("@total_folders", totalFolders);
            cmd.Parameters.AddWithValue("@total_size", totalSize);
            cmd.Parameters.AddWithValue("@duration_seconds", durationSeconds);
            var result = await cmd.ExecuteScalarAsync();
            return Convert.ToInt64(result);
        }

        public async Task SaveScanChangesAsync(long scanHistoryId, List<ScanChange> changes)
        {
            var conn = GetConnection();
            // All changes of one scan are written in one transaction, and any failure rolls back
            // every row of this batch and rethrows. An empty list commits an empty transaction.
            await using var transaction = conn.BeginTransaction();
            try
            {
                await using var cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = @"
                INSERT INTO scan_changes (scan_history_id, change_type, file_path, file_name, file_size)
                VALUES (@scan_history_id, @change_type, @file_path, @file_name, @file_size)
            ";

                foreach (var change in changes)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@scan_history_id", scanHistoryId);
                    cmd.Parameters.AddWithValue("@change_type", change.ChangeType);
                    cmd.Parameters.AddWithValue("@file_path", change.FilePath);
                    cmd.Parameters.AddWithValue("@file_name", change.FileName);
                    cmd.Parameters.AddWithValue("@file_size", change.FileSize);
                    await cmd.ExecuteNonQueryAsync();
                }

                await transaction.CommitAsync();
            }
            catch
            {
                await transaction.RollbackAsync();
                throw;
            }
        }

        public async Task<List<ScanHistoryEntry>> GetScanHistoryAsync(long diskId)
        {
            var history = new List<ScanHistoryEntry>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // Newest first, by the text order of the "O" scan_date strings.
            cmd.CommandText = "SELECT * FROM scan_history WHERE disk_id = @disk_id ORDER BY scan_date DESC";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // Read by position in scan_history column order id, disk_id, scan_date,
                // total_files, total_folders, total_size, duration_seconds.
                history.Add(new ScanHistoryEntry
                {
                    Id = reader.GetInt64(0),
                    DiskId = reader.GetInt64(1),
                    ScanDate = DateTime.Parse(reader.GetString(2)),
                    TotalFiles = reader.GetInt32(3),
                    TotalFolders = reader.GetInt32(4),
                    TotalSize = reader.GetInt64(5),
                    DurationSeconds = reader.GetInt32(6)
                });
            }
            return history;
        }

        public async Task<List<ScanChange>> GetScanChangesAsync(long scanHistoryId)
        {
            var changes = new List<ScanChange>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            // Sorted by change_type and then by file_name, so the changes come back grouped by
            // kind.
            cmd.CommandText = "SELECT * FROM scan_changes WHERE scan_history_id = @scan_history_id ORDER BY change_type, file_name";
            cmd.Parameters.AddWithValue("@scan_history_id", scanHistoryId);
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                changes.Add(new ScanChange
                {
                    Id = reader.GetInt64(0),
                    ScanHistoryId = reader.GetInt64(1),
                    ChangeType = reader.GetString(2),
                    FilePath = reader.GetString(3),
                    FileName = reader.GetString(4),
                    FileSize = reader.GetInt64(5)
                });
            }
            return changes;
        }

        public async Task<Dictionary<string, (long size, DateTime? modifiedDate)>> GetAllFilePathsForDiskAsync(long diskId)
        {
            // Builds a map from path to size and modified date for every file of the disk, loaded
            // fully into memory. If two rows share a path, the one read last wins, because the
            // indexer overwrites.
            var paths = new Dictionary<string, (long size, DateTime? modifiedDate)>();
            var conn = GetConnection();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT path, size, modified_date FROM files WHERE disk_id = @disk_id AND is_folder = 0";
            cmd.Parameters.AddWithValue("@disk_id", diskId);
            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                var path = reader.GetString(0);
                var size = reader.GetInt64(1);
                DateTime? modifiedDate = reader.IsDBNull(2) ? null : DateTime.Parse(reader.GetString(2));
                paths[path] = (size, modifiedDate);
            }
            return paths;
        }

        // ==================== ADVANCED SEARCH ====================

        public async Task<(List<FileEntry> Files, int TotalCount)> AdvancedSearchAsync(
            AdvancedSearchFilter filter,
            List<long>? diskIds = null,
            int page = 1,
            int pageSize = 1000,
            string sortColumn = "filename",
            bool sortAscending = true)
        {
            // Filters files one page at a time and also returns the total number of matches.
            // Conditions and their values are collected side by side. Every user value goes in as
            // a named parameter, and the same dictionary binds both the count query and the data
            // query.
            var files = new List<FileEntry>();
            var conn = GetConnection();

            // Buduj WHERE clause
            var conditions = new List<string>();
            var parameters = new Dictionary<string, object>();

            // Disk filter - jeśli diskIds jest załadowane, filtruj po nich, w przeciwnym razie użyj filter.DiskId dla backward compatibility
            if (diskIds != null && diskIds.Count > 0)
            {
                // One disk uses @disk_id. Several disks get numbered parameters, so ids [3, 8]
                // give f.disk_id IN (@disk0,@disk1). filter.DiskId is consulted only when diskIds
                // is null or empty.
                if (diskIds.Count == 1)
                {
                    conditions.Add("f.disk_id = @disk_id");
                    parameters["@disk_id"] = diskIds[0];
                }
                else
                {
                    var diskIdParams = diskIds.Select((d, i) => $"@disk{i}").ToList();
                    conditions.Add($"f.disk_id IN ({string.Join(",", diskIdParams)})");
                    for (int i = 0; i < diskIds.Count; i++)
                        parameters[$"@disk{i}"] = diskIds[i];
                }
            }
            else if (filter.DiskId.HasValue)
            {
                conditions.Add("f.disk_id = @disk_id");
                parameters["@disk_id"] = filter.DiskId.Value;
            }

            if (!string.IsNullOrWhiteSpace(filter.SearchText))
            {
                conditions.Add("(f.filename LIKE @search OR f.path LIKE @search)");
                // The search text may appear anywhere in the filename or the path; the one @search
                // value serves both sides of the OR.
                parameters["@search"] = $"%{filter.SearchText}%";
            }

            if (filter.MinSize.HasValue)
            {
                conditions.Add("f.size >= @min_size");
                parameters["@min_size"] = filter.MinSize.Value;
            }

            if (filter.MaxSize.HasValue)
            {
                conditions.Add("f.size <= @max_size");
                parameters["@max_size"] = filter.MaxSize.Value;
            }

            if (filter.DateFrom.HasValue)
            {
                conditions.Add("f.modified_date >= @date_from");
                parameters["@date_from"] = filter.DateFrom.Value.ToString("O");
            }

            if (filter.DateTo.HasValue)
            {
                // DateTo is compared with <= against its full "O" string, so it includes times up
                // to that exact instant and nothing later in the day.
                conditions.Add("f.modified_date <= @date_to");
                parameters["@date_to"] = filter.DateTo.Value.ToString("O");
            }

            if (filter.Extensions?.Count > 0)
            {
                var extParams = filter.Extensions.Select((e, i) => $"@ext{i}").ToList();
                conditions.Add($"f.extension IN ({string.Join(",", extParams)})");
                for (int i = 0; i < filter.Extensions.Count; i++)
                {
                    var ext = filter.Extensions[i];
                    // Each extension is normalized before binding, so JPG and .Jpg both become
                    // .jpg.
                    if (!ext.StartsWith('.'))
                        ext = "." + ext;
                    parameters[$"@ext{i}"] = ext.ToLowerInvariant();
                }
            }

            // FoldersOnly wins when both flags are set. With neither flag set, folders and files
            // are both returned.
            if (filter.FoldersOnly)
                conditions.Add("f.is_folder = 1");
            else if (filter.FilesOnly)
                conditions.Add("f.is_folder = 0");

            string whereClause = conditions.Count > 0 ? "WHERE " + string.Join(" AND ", conditions) : "";

            // Sortowanie - mapuj nazwy kolumn na rzeczywiste kolumny bazy danych
            string sortExpr = sortColumn.ToLowerInvariant() switch
            {
                "name" or "filename" => "f.filename",
                "size" => "f.size",
                "date" or "modifieddate" => "f.modified_date",
                "type" or "extension" => "f.extension",
                "disk" => "f.disk_id",
                _ => "f.filename"
            };
            // Only one of the fixed column expressions from the switch reaches ORDER BY, never
            // sortColumn itself; an unknown name sorts by filename.
            string sortDirection = sortAscending ? "ASC" : "DESC";
            string orderClause = $"ORDER BY {sortExpr} {sortDirection}";

            // Paginacja
            int offset = (page - 1) * pageSize;

            // Query z tagami
            string countQuery;
            string dataQuery;

            // With tags, files are joined to file_tags, so a file carrying two of the chosen tags
            // appears twice; COUNT(DISTINCT f.id) and SELECT DISTINCT collapse it back to one. The
            // tag condition is joined with AND when other conditions exist, and otherwise it
            // starts the WHERE clause.
            if (filter.TagIds?.Count > 0)
            {
                var tagParams = filter.TagIds.Select((t, i) => $"@tag{i}").ToList();
                for (int i = 0; i < filter.TagIds.Count; i++)
                    parameters[$"@tag{i}"] = filter.TagIds[i];

                var tagCondition = $"ft.tag_id IN ({string.Join(",", tagParams)})";
                countQuery = $@"
                SELECT COUNT(DISTINCT f.id) FROM files f
                JOIN file_tags ft ON f.id = ft.file_id
                {whereClause} {(conditions.Count > 0 ? "AND" : "WHERE")} {tagCondition}";
                dataQuery = $@"
                SELECT DISTINCT f.* FROM files f
                JOIN file_tags ft ON f.id = ft.file_id
                {whereClause} {(conditions.Count > 0 ? "AND" : "WHERE")} {tagCondition}
                {orderClause}
                LIMIT @limit OFFSET @offset";
            }
            else
            {
                countQuery = $"SELECT COUNT(*) FROM files f {whereClause}";
                dataQuery = $@"
                SELECT f.* FROM files f
                {whereClause}
                {orderClause}
                LIMIT @limit OFFSET @offset";
            }

            // Wykonaj count query
            await using var countCmd = conn.CreateCommand();
            countCmd.CommandText = countQuery;
            foreach (var kv in parameters)
                countCmd.Parameters.AddWithValue(kv.Key, kv.Value);
            // The total ignores paging, so it counts every match, not only the rows on the
            // requested page.
            var totalCount = Convert.ToInt32(await countCmd.ExecuteScalarAsync());

            // Wykonaj data query
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = dataQuery;
            // @limit and @offset are added only after the count query was bound, so COUNT sees the
            // whole match set. offset = (page − 1) × pageSize: page 1 skips nothing, and page 3
            // with pageSize 1000 skips 2000 rows.
            parameters["@limit"] = pageSize;
            parameters["@offset"] = offset;
            foreach (var kv in parameters)
                cmd.Parameters.AddWithValue(kv.Key, kv.Value);

            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                files.Add(ReadFile(reader));
            }

            return (files, totalCount);
        }

        // Maintenance - Compact database to reclaim unused space
        public void Vacuum()
        {
            // Runs VACUUM synchronously on the shared connection, still in WAL mode, without the
            // checkpoint or journal-mode steps of VacuumAsync.
            var conn = GetConnection();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "VACUUM";
            cmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
            // Closes and disposes the shared connection only on the first call. When
            // DeleteDiskAsync or VacuumAsync left the field null, there is nothing to close.
            if (!_disposed)
            {
                _connection?.Close();
                _connection?.Dispose();
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }
    }
}
