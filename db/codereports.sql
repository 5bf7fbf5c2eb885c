-- Reports built in code (Эталонный отчет, Статьи затрат, Выгрузка САП, CrsJalbetixReport): contractors of the
-- SMB works, service lines, drill rigs, documents of the works, classification of SAP postings.

CREATE TABLE IF NOT EXISTS "CRS_smb_well_contractor" (
	"dbid" uuid PRIMARY KEY,
	"uidSmbGtm" uuid NOT NULL,
	"uidContractor" uuid NOT NULL,
	"uidContractorLine" uuid NOT NULL,
	"contractorName" text NULL,
	"contractorShortName" text NULL
);

CREATE TABLE IF NOT EXISTS "REF_company_line" (
	"dbid" uuid PRIMARY KEY,
	"value" text NULL,
	"abbrValue" text NULL
);

CREATE TABLE IF NOT EXISTS "REF_v_drill_rig" (
	"dbid" uuid PRIMARY KEY,
	"name" text NULL,
	"maxHeave" double precision NULL,
	"drillDepth" double precision NULL
);

CREATE TABLE IF NOT EXISTS "CRS_rd_doc" (
	"dbid" uuid PRIMARY KEY,
	"uidObject" uuid NOT NULL,
	"uidDocType" uuid NOT NULL,
	"docDate" timestamp NULL
);

CREATE TABLE IF NOT EXISTS "TblSapCalculationSetItems" (
	"dbid" uuid PRIMARY KEY,
	"CostCategoryItem" text NULL,
	"CategoryItemName" text NULL,
	"CostItem" text NULL,
	"CostItemName" text NULL,
	"EkubrdService" text NULL,
	"EcuBrdServiceName" text NULL,
	"Uoms" text NULL,
	"ContractorName" text NULL,
	"DzoName" text NULL,
	"TransactionDate" timestamp NULL,
	"TransactionCount" integer NOT NULL DEFAULT 0,
	"Ammount" numeric NOT NULL DEFAULT 0,
	"uidSet" uuid NULL
);
