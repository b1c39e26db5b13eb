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

-- Two producers stored in the reverse order of their IDs.
INSERT INTO dbo."producer" ("prodID", "producerName") VALUES (900002, 'Paged seed B'), (900001, 'Paged seed A');

-- This month a year ago: a sale of PID-SEED (3 packs at 60) and 5 kg of spoilage of a Pasalubong product.
INSERT INTO dbo."product" ("productID", "productName", "categoryID", "isActive", "stocks", "unit") VALUES
    ('PID-SEED-GIFT', 'Seeded spoilage a year ago', 1, true, 10, 'pcs');
INSERT INTO dbo."ledger" ("ledgerID", "logDate", "Uid", "CashAmount") VALUES
    ('LID-SEED-LASTYEAR', now() - interval '1 year', 'UN-SEED', 180);
INSERT INTO dbo."ledgerDetails" ("ledgerDetailsID", "qty", "productID", "ledgerID", "priceID", "transactionStatusID", "pricePerKG", "produceKG", "spoilageKG") VALUES
    ('LDID-SEED-LASTYEAR-1', 3, 'PID-SEED', 'LID-SEED-LASTYEAR', 'PRI-SEED', 1002, 60, 0.25, NULL),
    ('LDID-SEED-LASTYEAR-2', NULL, 'PID-SEED-GIFT', 'LID-SEED-LASTYEAR', NULL, 1004, NULL, NULL, 5);
