-- Sample data. With 2006, factor 1 and sub factor 3 the bands are low 2, medium 6, high 10 and the
-- overall maximum 14 (location 33's values count too; its 0 does not count for the minimum). Sub factor 5's
-- maximum, 7.125, shows as 7.12 in the legend.
INSERT INTO SubLocations (MLocationID, SLocationID, SLocationEngName) VALUES
    (32, 1, 'Northfield'), (32, 2, 'Eastbrook'), (32, 3, 'Southgate'), (32, 4, 'Westmoor'),
    (33, 1, 'Hillside'), (33, 2, 'Riverside');

-- Seed points inside the four regions of MapImgs/Maps400/32.bmp. The row at GeomRange 200 lies in
-- the small separate region in the top-left corner of that image, which is never filled.
INSERT INTO Geometries (MLocationID, SLocationID, GeomRange, GeomX, GeomY) VALUES
    (32, 1, 400, 100, 100), (32, 2, 400, 300, 100), (32, 3, 400, 100, 300), (32, 4, 400, 300, 300),
    (32, 1, 200, 40, 40);

INSERT INTO IndicatorsValues (MLocationID, SLocationID, MFactorID, SFactorID, RYear, DataLevelID, FactorValue) VALUES
    (32, 1, 1, 3, 2006, 2, 2.0), (32, 2, 1, 3, 2006, 2, 5.0), (32, 3, 1, 3, 2006, 2, 8.5), (32, 4, 1, 3, 2006, 2, 11.0),
    (33, 1, 1, 3, 2006, 2, 14.0), (33, 2, 1, 3, 2006, 2, 0),
    (32, 1, 1, 4, 2006, 2, 1.0), (32, 2, 1, 4, 2006, 2, 3.0), (32, 3, 1, 4, 2006, 2, 4.0), (32, 4, 1, 4, 2006, 2, 6.0),
    (32, 1, 1, 3, 2007, 2, 3.0), (32, 2, 1, 3, 2007, 2, 4.0), (32, 3, 1, 3, 2007, 2, 6.0), (32, 4, 1, 3, 2007, 2, 9.0),
    (32, 1, 1, 5, 2006, 2, 1.0), (32, 2, 1, 5, 2006, 2, 3.0), (32, 3, 1, 5, 2006, 2, 5.0), (32, 4, 1, 5, 2006, 2, 7.125);
