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

-- A sale on a past day (2025-02-03): 4 packs of 0.25 kg at 60, by a seeded user.
INSERT INTO dbo."user" ("Uid", "uname", "upass", "name") VALUES ('UN-SEED', 'seed', '-', 'Seed');
INSERT INTO dbo."product" ("productID", "productName", "categoryID", "isActive", "stocks", "unit") VALUES
    ('PID-SEED', 'Seeded past sale', 2, true, 10, 'kg');
INSERT INTO dbo."priceHistory" ("priceID", "price", "logDate", "cost", "barcodeID") VALUES
    ('PRI-SEED', 60, '2025-02-03', 40, 'SEEDBC');
INSERT INTO dbo."ProductPrice" ("productID", "priceID", "isActive", "producePacks", "unit", "producePacksInKG") VALUES
    ('PID-SEED', 'PRI-SEED', true, 5, 'pack', 0.25);
INSERT INTO dbo."ledger" ("ledgerID", "logDate", "Uid", "CashAmount") VALUES
    ('LID-SEED-PAST', '2025-02-03 10:00', 'UN-SEED', 300);
INSERT INTO dbo."ledgerDetails" ("ledgerDetailsID", "qty", "productID", "ledgerID", "priceID", "transactionStatusID", "pricePerKG", "produceKG") VALUES
    ('LDID-SEED-PAST', 4, 'PID-SEED', 'LID-SEED-PAST', 'PRI-SEED', 1002, 60, 0.25);
