-- Plan schedules: references of works, well kinds, categories, formations, signers' positions;
-- users' schedule settings; the wellsite's runs and drill schemas.
CREATE TABLE IF NOT EXISTS "CRS_ref_work" ("dbid" uuid PRIMARY KEY, "value" text);
CREATE TABLE IF NOT EXISTS "CRS_ref_well_kind" ("dbid" uuid PRIMARY KEY, "value" text, "abbrValue" text);
CREATE TABLE IF NOT EXISTS "CRS_ref_well_category" ("dbid" uuid PRIMARY KEY, "value" text);
CREATE TABLE IF NOT EXISTS "CRS_ref_formation" ("dbid" uuid PRIMARY KEY, "value" text);
CREATE TABLE IF NOT EXISTS "CRS_ref_position" ("hid" uuid, "value" text);
CREATE TABLE IF NOT EXISTS "REF_v_well_owner" ("dbid" uuid PRIMARY KEY, "name" text);
CREATE TABLE IF NOT EXISTS "CRS_ui_work_settings" (
	"dbid" uuid PRIMARY KEY, "uidWork" uuid NOT NULL, "uidWellKind" uuid, "uidWellCategory" uuid, "uidFormation" uuid, "uidGeoTarget" integer,
	"movement" double precision, "offsetFrom" double precision, "offsetTo" double precision,
	"hasPilot" boolean, "hasGas" boolean, "hasHydrofracturing" boolean, "isBase" boolean, "hatchStyle" integer,
	"textColorARGB" integer, "foregroundColorARGB" integer, "borderColorARGB" integer, "backgroundColorARGB" integer
);
CREATE TABLE IF NOT EXISTS "CRS_ui_graphic_params_settings" (
	"dbid" uuid PRIMARY KEY, "uidDrillPlan" uuid, "uidUser" text, "uidTypeReport" integer NOT NULL, "uidWork" uuid NOT NULL,
	"numberWell" boolean, "penetration" boolean, "duration" boolean, "datetime" boolean
);
CREATE TABLE IF NOT EXISTS "CRS_ui_report_signature_settings" (
	"dbid" uuid PRIMARY KEY, "uidOwner" uuid, "name" text, "uidPosition" uuid, "num" integer, "horizontalAlignment" integer, "verticalAlignment" integer
);
CREATE TABLE IF NOT EXISTS "wsr_run" ("dbid" uuid PRIMARY KEY, "uidComplex" uuid NOT NULL, "num" integer NOT NULL DEFAULT 0, "timeBegin" timestamp, "timeEnd" timestamp);
CREATE TABLE IF NOT EXISTS "wsr_drill_run" ("dbid" uuid PRIMARY KEY, "uidRun" uuid NOT NULL, "mdTop" double precision, "mdBottom" double precision);
CREATE TABLE IF NOT EXISTS "wsr_drill_schema" ("dbid" uuid PRIMARY KEY, "uidWellKind" uuid);
