-- Summary figures of the companies by month (the rating of the subsidiaries).
CREATE TABLE IF NOT EXISTS "CRS_summary_data" ("uidCompany" uuid NOT NULL, "uidParam" uuid NOT NULL, "year" integer NOT NULL, "month" integer NOT NULL, "value" double precision, PRIMARY KEY ("uidCompany", "uidParam", "year", "month"));
