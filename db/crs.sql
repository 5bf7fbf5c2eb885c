-- Схема базы CRS (PostgreSQL вместо Oracle): таблицы, которые отображают классы Crs.Db.
CREATE TABLE IF NOT EXISTS "CRS_report" (
	"dbid" uuid PRIMARY KEY,
	"uidReport" uuid NOT NULL,
	"creatorName" text,
	"editorName" text,
	"timeCreation" timestamp NOT NULL,
	"timeEditing" timestamp NOT NULL,
	"dateFrom" timestamp NOT NULL,
	"inclusiveDateTo" timestamp NOT NULL,
	"objectsType" uuid NOT NULL,
	"objects" text NOT NULL,
	"name" text,
	"reportArgs" text,
	"timeCreationBegin" timestamp,
	"timeCreationEnd" timestamp,
	"reportExtension" text,
	"reportBytes" bytea
);
CREATE TABLE IF NOT EXISTS "CRS_usoi_abonent" ("smbId" uuid PRIMARY KEY, "code" text);
CREATE TABLE IF NOT EXISTS "REF_company" ("dbid" uuid PRIMARY KEY, "name" text, "abbrName" text, "fullName" text);
CREATE TABLE IF NOT EXISTS "REF_v_company" ("dbid" uuid PRIMARY KEY, "uidParent" uuid, "name" text, "abbrName" text, "fullName" text);
CREATE TABLE IF NOT EXISTS "REF_locality" ("dbid" uuid PRIMARY KEY, "name" text, "reducedName" text);
CREATE TABLE IF NOT EXISTS "REF_operator" ("dbid" uuid PRIMARY KEY, "uidCompany" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "REF_operator2locality" ("uidOperator" uuid NOT NULL, "uidLocality" uuid NOT NULL, PRIMARY KEY ("uidOperator", "uidLocality"));
CREATE TABLE IF NOT EXISTS "CRS_ref_field" ("dbid" uuid PRIMARY KEY, "uidOwner" uuid NOT NULL, "uidWSLocality" uuid, "value" text, "reducedValue" text);
CREATE TABLE IF NOT EXISTS "wsr_well" ("dbid" uuid PRIMARY KEY, "uidCluster" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_well_cluster" ("dbid" uuid PRIMARY KEY, "uidLocality" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_well_work" ("dbid" uuid PRIMARY KEY, "uidWell" uuid NOT NULL, "uidOperator" uuid);
CREATE TABLE IF NOT EXISTS "wsr_well_phase" ("dbid" uuid PRIMARY KEY, "uidType" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_complex" ("dbid" uuid PRIMARY KEY, "uidWellPhase" uuid NOT NULL, "timeBegin" timestamp, "timeEnd" timestamp);
CREATE TABLE IF NOT EXISTS "wsr_stage" ("dbid" uuid PRIMARY KEY, "uidComplex" uuid NOT NULL);
CREATE TABLE IF NOT EXISTS "wsr_losttime_incident" ("dbid" uuid PRIMARY KEY, "uidStage" uuid NOT NULL, "timeBegin" timestamp, "timeEnd" timestamp, "uidReason" uuid NOT NULL,
	"uidCauserCompany" uuid, "uidCauserCompanyLine" uuid);
CREATE TABLE IF NOT EXISTS "wsr_v_install_activity" ("dbid" uuid PRIMARY KEY, "timeBegin" timestamp NOT NULL, "timeEnd" timestamp);
CREATE TABLE IF NOT EXISTS "CRS_smb_well" (
	"uidSmbGtm" uuid PRIMARY KEY,
	"localityName" text, "clusterName" text, "wellName" text, "drillRig" text,
	"drillBeginActual" timestamp, "drillEndActual" timestamp, "explorationEndActual" timestamp,
	"vnrBeginActual" timestamp, "vnrEndActual" timestamp, "exploitationBeginActual" timestamp,
	"drillType" integer NOT NULL DEFAULT 0, "profileType" integer NOT NULL DEFAULT 0, "categoryType" integer NOT NULL DEFAULT 0,
	"measuredDepthActual" double precision,
	"dzoName" text, "uidSmbCompany" uuid NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000',
	"drillBeginPlanned" timestamp, "drillEndPlanned" timestamp, "uidProfileType" uuid,
	"uidSmbWell" uuid, "uidSmbCluster" uuid, "uidNarZakazWell" uuid, "uidProduction" text,
	"pilotPenetrationActual" double precision, "pilotDepthActual" double precision, "stadyKickoffDepth" double precision,
	"vmrCompanyName" text, "explorationCompanyName" text,
	"useRUS" boolean NOT NULL DEFAULT false, "useSVP" boolean NOT NULL DEFAULT false, "oisWellbore" integer,
	"vmrBeginActual" timestamp, "vmrEndActual" timestamp,
	"explorationBeginPlanned" timestamp, "explorationEndPlanned" timestamp, "explorationBeginActual" timestamp,
	"vnrBeginPlanned" timestamp, "vnrEndPlanned" timestamp, "exploitationBeginPlanned" timestamp,
	"debitMassActual" double precision, "debitMassPlanned" double precision, "debitVolumeActual" double precision, "debitVolumePlanned" double precision,
	"mudTypes" text, "equipmentPumps" text, "equipmentCleaning" text, "equipmentBits" text, "equipmentDownholeMotors" text,
	"grpCount" integer, "proppantVolumePlanned" double precision, "proppantVolumeActual" double precision, "perforationIntervalActual" double precision,
	"timeCreation" timestamp NOT NULL DEFAULT now(), "timeEditing" timestamp NOT NULL DEFAULT now(), "creatorName" text, "editorName" text,
	"dzoShortName" text, "uidSmbLocality" uuid, "dataVvodaVOsnovnyeFondy" timestamp,
	"dn7CodeActual" integer, "uidDrillCompany" uuid, "drillCompany" text,
	"offsetActual" double precision, "pilotCount" integer,
	"vmrMobilizationCountActual" integer, "vmrPereezdCountActual" integer, "vmrPrimaryMontageCountActual" integer,
	"vmrMontageCountActual" integer, "vmrDemontageCountActual" integer
);
CREATE TABLE IF NOT EXISTS "CRS_smb_well_stage" ("dbid" uuid PRIMARY KEY, "uidSmbGtm" uuid NOT NULL);
