-- Rows the tests read and the site never writes: two municipalities and their barangays.
INSERT INTO dbo."trefCityMun" ("id", "psgcCode", "cityMunDesc", "regDesc", "provCode", "citymunCode") VALUES
    (1, 101, 'TEST TOWN', 1, 11, 90001),
    (2, 102, 'OTHER TOWN', 1, 11, 90002);

INSERT INTO dbo."trefBrgy" ("id", "brgyCode", "brgyDesc", "regCode", "provCode", "citymunCode") VALUES
    (1, 9000101, 'POBLACION', 1, 11, 90001),
    (2, 9000102, 'SAN ISIDRO', 1, 11, 90001),
    (3, 9000201, 'MABINI', 1, 11, 90002);

-- A product whose stocks were never set (the site always stores 0 for a new product).
INSERT INTO dbo."product" ("productID", "productName", "categoryID", "isActive", "stocks", "unit") VALUES
    ('PID-NULLSTOCK', 'Seeded without stocks', 2, true, NULL, 'kg');
