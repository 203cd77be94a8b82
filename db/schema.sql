-- The tables and columns that DataHandler's SQL names, in types that SQL Server and SQLite both take.
CREATE TABLE SubLocations (
    MLocationID INT NOT NULL,
    SLocationID INT NOT NULL,
    SLocationEngName NVARCHAR(100) NOT NULL
);

-- One fill seed point (GeomX, GeomY) per sub-location for each map size (GeomRange).
CREATE TABLE Geometries (
    MLocationID INT NOT NULL,
    SLocationID INT NOT NULL,
    GeomRange INT NOT NULL,
    GeomX INT NOT NULL,
    GeomY INT NOT NULL
);

CREATE TABLE IndicatorsValues (
    MLocationID INT NOT NULL,
    SLocationID INT NOT NULL,
    MFactorID INT NOT NULL,
    SFactorID INT NOT NULL,
    RYear INT NOT NULL,
    DataLevelID INT NOT NULL,
    FactorValue FLOAT NULL
);
