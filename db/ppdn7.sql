-- ППДН-7 reports: the company structure's short names (sheet titles).

CREATE TABLE IF NOT EXISTS "CRS_ref_structure_company" (
	"dbid" uuid PRIMARY KEY,
	"reducedName" text NULL
);
