-- Drilling data of the operative footage report (3B816F6C): organisations and their subsidiaries,
-- inclinometry surveys, wells and well templates.

CREATE TABLE IF NOT EXISTS "Org" (
	"ORG_MODIF_ID" uuid NOT NULL,
	"NAME" text NULL
);

CREATE TABLE IF NOT EXISTS "UpperOrgs" (
	"ORG_MODIF_ID" uuid NOT NULL,
	"UPPER_ORG" uuid NOT NULL
);

CREATE TABLE IF NOT EXISTS "AzimuthSurveyInfo" (
	"AZIMUTH_SURVEY_ID" uuid PRIMARY KEY,
	"WellID" uuid NOT NULL,
	"PAD_ID" uuid NULL, "DZO_ID" uuid NULL, "TBU_ID" uuid NULL,
	"WELL_DEPTH" numeric NULL, "TZAB" numeric NULL,
	"DRILL_END" timestamp NULL,
	"ROW_TIME" timestamp NOT NULL
);

CREATE TABLE IF NOT EXISTS "Well" (
	"ID" uuid PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS "WELL_TEMPLATE" (
	"ID" uuid PRIMARY KEY,
	"WELL_TYPE" integer NOT NULL
);
