-- SAP costs: calculation sets, vendors, balance units, transactions, SPP-to-well links; drill plans.

CREATE TABLE IF NOT EXISTS "TblSapCalculationSet" (
	"dbid" uuid PRIMARY KEY,
	"uidParent" uuid NULL,
	"name" text NULL,
	"isMto" boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS "CRS_SapVendor" (
	"code" text PRIMARY KEY,
	"uidSmbCompany" uuid NULL,
	"VendorName" text NULL
);

CREATE TABLE IF NOT EXISTS "CRS_SapBe" (
	"code" text PRIMARY KEY,
	"uidSmbCompany" uuid NOT NULL
);

CREATE TABLE IF NOT EXISTS "CRS_SapTransaction" (
	"dbid" uuid PRIMARY KEY,
	"DzoCode" text NULL,
	"WorkBreakdownStructure" text NULL,
	"WorkBreakdownStructureName" text NULL,
	"Contractor" text NULL,
	"ContractorName" text NULL,
	"CostItem" text NULL,
	"CostItemName" text NULL,
	"CostCategoryName" text NULL,
	"IsCreditPc" boolean NOT NULL DEFAULT false,
	"calculatedCategory" uuid NULL,
	"calculatedSubCategory" uuid NULL,
	"EkubrdServiceName" text NULL,
	"InternalContract" text NULL,
	"Ammount" numeric NOT NULL DEFAULT 0,
	"TransactionDate" timestamp NOT NULL,
	"ChargeDate" timestamp NULL,
	"ActDate" timestamp NULL,
	"DocumentDate" timestamp NULL,
	"DeliveryDate" timestamp NULL,
	"DzoName" text NULL,
	"EkubrdService" text NULL,
	"ChargeDocumentMark" text NULL,
	"uidSmbGtm" uuid NULL,
	"IsExcludedSpp" boolean NOT NULL DEFAULT false,
	"DrillType" integer NOT NULL DEFAULT 0
);
CREATE INDEX IF NOT EXISTS "CRS_SapTransaction_WorkBreakdownStructure" ON "CRS_SapTransaction" ("WorkBreakdownStructure");
CREATE INDEX IF NOT EXISTS "CRS_SapTransaction_Contractor" ON "CRS_SapTransaction" ("Contractor");

CREATE TABLE IF NOT EXISTS "CRS_sap_spp" (
	"dbid" uuid PRIMARY KEY,
	"uidSmbGtm" uuid NULL,
	"uidSpp" text NULL,
	"designSolution" text NULL
);
CREATE INDEX IF NOT EXISTS "CRS_sap_spp_uidSpp" ON "CRS_sap_spp" ("uidSpp");

CREATE TABLE IF NOT EXISTS "CRS_drill_plan" (
	"dbid" uuid PRIMARY KEY,
	"planYear" integer NOT NULL,
	"uidDzo" uuid NOT NULL,
	"drillType" integer NOT NULL,
	"planTypeName" text NULL,
	"planType" integer NOT NULL DEFAULT 0,
	"planStatus" integer NOT NULL DEFAULT 0,
	"planKind" integer NOT NULL DEFAULT 0, "headApprovalDate" timestamp NULL
);

CREATE TABLE IF NOT EXISTS "CRS_drill_plan_value" (
	"dbid" uuid PRIMARY KEY,
	"uidPlan" uuid NOT NULL,
	"parameter" text NOT NULL,
	"year" integer NOT NULL,
	"month" integer NOT NULL,
	"wellType" integer NOT NULL,
	"value" double precision NULL
);

CREATE TABLE IF NOT EXISTS "CRS_drill_plan_parameter" (
	"id" text PRIMARY KEY,
	"displayName" text NULL,
	"uom" text NULL
);
