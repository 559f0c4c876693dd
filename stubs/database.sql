-- Stand-in for the product's database: one SQLite file, database.db in the folder BnWinPath.
CREATE TABLE Mandanten (
    firmenKuerzel TEXT PRIMARY KEY
);

-- Accounts of mandant '' are the shared ones, read where BnWinEigeneGrunddaten is false.
CREATE TABLE UglAccounts (
    mandant TEXT NOT NULL,
    host TEXT NOT NULL,
    port INTEGER NOT NULL DEFAULT 21,
    user TEXT NOT NULL,
    password TEXT NOT NULL,
    remoteFolder TEXT NOT NULL,
    localFolder TEXT NOT NULL
);

CREATE TABLE DbLog (
    mandant TEXT NOT NULL,
    user TEXT,
    time TEXT NOT NULL,
    text TEXT
);

CREATE TABLE ServiceInfo (
    serviceName TEXT PRIMARY KEY,
    busy INTEGER NOT NULL DEFAULT 0,
    lastStart TEXT,
    lastEnd TEXT
);
