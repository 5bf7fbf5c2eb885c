-- Факт ЭБ и ЗБС: daily work records of SMB wells by wellbore; drill rigs with their hook load.

CREATE TABLE IF NOT EXISTS "CRS_well_stat_by_set" (
	"dbid" uuid PRIMARY KEY,
	"uidSmbWell" uuid NOT NULL,
	"uidWellbore" uuid NULL,
	"year" integer NOT NULL,
	"month" integer NOT NULL,
	"day" integer NOT NULL
);

CREATE TABLE IF NOT EXISTS "REF_drill_rig" (
	"dbid" uuid PRIMARY KEY,
	"name" text NULL,
	"maxHeave" double precision NULL
);
