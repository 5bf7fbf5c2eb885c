-- Well facts model: lost-time reasons, plan wells with their works, delays and costs.

CREATE TABLE IF NOT EXISTS "REF_losttime_reason" (
	"dbid" uuid PRIMARY KEY,
	"value" text NULL,
	"uidParent" uuid NULL
);

CREATE TABLE IF NOT EXISTS "CRS_drill_plan_well" (
	"dbid" uuid PRIMARY KEY,
	"uidPlan" uuid NOT NULL,
	"uidSmbGtm" uuid NOT NULL,
	"uidActualSmbWell" uuid NULL,
	"uidDrillWell" uuid NOT NULL,
	"uidSmbCluster" uuid NOT NULL,
	"uidSmbLocality" uuid NULL,
	"localityName" text NULL, "clusterName" text NULL, "wellName" text NULL,
	"drillType" integer NOT NULL DEFAULT 0, "profileType" integer NOT NULL DEFAULT 0, "categoryType" integer NOT NULL DEFAULT 0,
	"dn7Code" integer NULL,
	"uidWellKind" uuid NULL,
	"uidWellCategory" uuid NULL,
	"isGasWell" boolean NOT NULL DEFAULT false,
	"uidDrillCompany" uuid NULL, "drillCompany" text NULL, "drillBrigade" text NULL, "drillRig" text NULL,
	"depth" double precision NULL, "offset" double precision NULL,
	"pilotCount" integer NOT NULL DEFAULT 0, "grpCount" integer NOT NULL DEFAULT 0,
	"idGeoTarget" integer NULL, "prodCasingDiameter" double precision NULL,
	"drillBegin" timestamp NULL, "drillEnd" timestamp NULL,
	"explorationBegin" timestamp NULL, "explorationEnd" timestamp NULL,
	"vmrBegin" timestamp NULL, "vmrEnd" timestamp NULL,
	"vnrBegin" timestamp NULL, "vnrEnd" timestamp NULL,
	"exploitationBegin" timestamp NULL,
	"uidWellPhase" uuid NULL, "rigUpActual" timestamp NULL, "autonomyOnPower" boolean NULL,
	"plnCorGlub" double precision NOT NULL DEFAULT 0, "actCorGlub" double precision NOT NULL DEFAULT 0,
	"isDeleted" integer NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS "CRS_drill_plan_well_uidPlan" ON "CRS_drill_plan_well" ("uidPlan");

CREATE TABLE IF NOT EXISTS "CRS_drill_plan_work" (
	"dbid" uuid PRIMARY KEY,
	"uidPlanWell" uuid NOT NULL,
	"uidWork" uuid NULL,
	"workName" text NULL,
	"beginDate" timestamp NOT NULL,
	"endDate" timestamp NOT NULL,
	"movement" double precision NULL,
	"contractorName" text NULL, "brigadeName" text NULL, "rigName" text NULL
);
CREATE INDEX IF NOT EXISTS "CRS_drill_plan_work_uidPlanWell" ON "CRS_drill_plan_work" ("uidPlanWell");

CREATE TABLE IF NOT EXISTS "CRS_drill_plan_delay" (
	"dbid" uuid PRIMARY KEY,
	"uidPlanWell" uuid NOT NULL,
	"uidReason" uuid NOT NULL,
	"countCoring" double precision NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS "CRS_drill_plan_well_cost" (
	"dbid" uuid PRIMARY KEY,
	"uidPlanWell" uuid NOT NULL,
	"uidSet" uuid NOT NULL,
	"cost" double precision NOT NULL DEFAULT 0
);
