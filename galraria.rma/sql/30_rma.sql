-- RMA, purchase orders and shipments: elements, product codes, warranty contracts, RMA tickets
-- (rows of ttcall with CALL_TYPE 'RM'), purchase orders, shipments and the serial-number uploads.
-- Conventions as in 02_functions.sql.

-- Kinds of equipment that are returned and shipped.
CREATE TABLE IF NOT EXISTS element (
	element_id   serial PRIMARY KEY,
	element_name varchar(100) NOT NULL
);

-- Product codes of an element, with the manufacturer's code.
CREATE TABLE IF NOT EXISTS productcode (
	productcode_id serial PRIMARY KEY,
	element_id     integer     NOT NULL REFERENCES element,
	product_code   varchar(50) NOT NULL DEFAULT '',
	manuf_code     varchar(50) NOT NULL DEFAULT ''
);

-- Warranty contracts of an organisation for an element: WARRANTEE_MONTHS months.
CREATE TABLE IF NOT EXISTS rma_contract (
	contract_id      serial PRIMARY KEY,
	agent_id         integer      NOT NULL,
	client_id        integer      NOT NULL,
	element_id       integer      NOT NULL DEFAULT 0,
	contract_name    varchar(100) NOT NULL DEFAULT '',
	warrantee_months integer      NOT NULL DEFAULT 12,
	created          timestamp    NOT NULL DEFAULT now()
);

-- Purchase orders of an organisation: STATUS 1 open, 2 sent (OrderStatus.xml).
CREATE TABLE IF NOT EXISTS purchase_order (
	po_id         serial PRIMARY KEY,
	agent_id      integer     NOT NULL,
	client_id     integer     NOT NULL,
	status        varchar(10) NOT NULL DEFAULT '1',
	person_id     integer     NOT NULL DEFAULT 0,
	created       timestamp   NOT NULL DEFAULT now(),
	last_modified timestamp   NOT NULL DEFAULT now()
);

-- Shipments to a site, against a purchase order (0 = none): STATUS 1 open, 2 sent.
CREATE TABLE IF NOT EXISTS shipment (
	shipment_id  serial PRIMARY KEY,
	agent_id     integer     NOT NULL,
	client_id    integer     NOT NULL DEFAULT 0,
	site_id      integer     NOT NULL DEFAULT 0,
	po_id        integer     NOT NULL DEFAULT 0,
	reference    varchar(50) NOT NULL DEFAULT '',
	status       varchar(10) NOT NULL DEFAULT '1',
	created      timestamp   NOT NULL DEFAULT now(),
	shipped_date timestamp
);

-- An upload of serial numbers (for a shipment, or against an RMA when SHIPMENT_ID is 0).
CREATE TABLE IF NOT EXISTS upload (
	upload_id   serial PRIMARY KEY,
	agent_id    integer     NOT NULL,
	client_id   integer     NOT NULL DEFAULT 0,
	site_id     integer     NOT NULL DEFAULT 0,
	shipment_id integer     NOT NULL DEFAULT 0,
	person_id   integer     NOT NULL DEFAULT 0,
	type        varchar(20) NOT NULL DEFAULT '',
	status      varchar(10) NOT NULL DEFAULT 'NEW',
	created     timestamp   NOT NULL DEFAULT now()
);

-- The serial numbers of the uploads, written by the code's own data adapters (SELECT * FROM
-- UPLOADED_ELEMENTS ...): STATUS NEW (pending), then SHIPPED or RETURNED once committed.
CREATE TABLE IF NOT EXISTS uploaded_elements (
	unique_id     serial PRIMARY KEY,
	upload_id     integer,
	shipment_id   integer,
	rma_id        integer,
	site_id       integer,
	element_id    integer,
	prodcode_id   integer,
	serial_number varchar(100),
	imie          varchar(50),
	status        varchar(10),
	committed_ts  timestamp
);

-- First data: the elements (no pane creates them).
INSERT INTO element (element_id, element_name) VALUES (1, 'Handset'), (2, 'Base station')
	ON CONFLICT DO NOTHING;
SELECT setval('element_element_id_seq', (SELECT max(element_id) FROM element));

-- Row types for results that share a name with an argument.
DROP TYPE IF EXISTS rma_ticket_row CASCADE;
CREATE TYPE rma_ticket_row AS ("CALL_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer,
	"RAISED_BY_PERSON_ID" integer, "CLIENT_NAME" varchar, "LOCATION_NAME" varchar, "SALUTATION" text,
	"SHORT_DESCRIPTION" text, "FULL_DESCRIPTION" text, "SERIAL_NUMBERS" varchar, "CUST_REF" varchar,
	"CALL_STATUS" varchar, "DATE_TIME_RAISED" timestamp, "DATE_TIME_LAST_MODIFIED" timestamp);

DROP TYPE IF EXISTS productcode_row CASCADE;
CREATE TYPE productcode_row AS ("PRODUCTCODE_ID" integer, "ELEMENT_ID" integer, "ELEMENT_NAME" varchar,
	"PRODUCT_CODE" varchar, "MANUF_CODE" varchar);

DROP TYPE IF EXISTS rma_contract_row CASCADE;
CREATE TYPE rma_contract_row AS ("CONTRACT_ID" integer, "CLIENT_ID" integer, "CLIENT_NAME" varchar,
	"ELEMENT_ID" integer, "ELEMENT_NAME" varchar, "CONTRACT_NAME" varchar, "WARRANTEE_MONTHS" integer);

DROP TYPE IF EXISTS po_row CASCADE;
CREATE TYPE po_row AS ("PO_ID" integer, "CLIENT_ID" integer, "CLIENT_NAME" varchar, "STATUS" varchar,
	"CREATED" timestamp, "LAST_MODIFIED" timestamp, "ITEMS" integer);

DROP TYPE IF EXISTS shipment_row CASCADE;
CREATE TYPE shipment_row AS ("SHIPMENT_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer,
	"CLIENT_NAME" varchar, "SITE_NAME" varchar, "PO_ID" integer, "REFERENCE" varchar, "STATUS" varchar,
	"CREATED" timestamp, "SHIPPED_DATE" timestamp);

DROP TYPE IF EXISTS upload_row CASCADE;
CREATE TYPE upload_row AS ("UPLOAD_ID" integer, "SITE_ID" integer, "SHIPMENT_ID" integer, "TYPE" varchar,
	"STATUS" varchar, "CREATED" timestamp, "ELEMENTS" integer);

DROP TYPE IF EXISTS uploaded_element_row CASCADE;
CREATE TYPE uploaded_element_row AS ("UNIQUE_ID" integer, "UPLOAD_ID" integer, "SHIPMENT_ID" integer,
	"RMA_ID" integer, "ELEMENT_NAME" varchar, "PRODUCT_CODE" varchar, "SERIAL_NUMBER" varchar,
	"IMIE" varchar, "STATUS" varchar, "COMMITTED_TS" timestamp);

-- RMA tickets the login may see (ticket_visible): one by SPECIFIC_CALL_ID or CallId, else those
-- of the organisation CLIENT_ID and site SITE_ID (0 = any) or the one SPECIFIC_RMA (0 = all).
CREATE OR REPLACE FUNCTION sds_get_rma_ticket("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer DEFAULT 0, "SITE_ID" integer DEFAULT 0, "SPECIFIC_RMA" integer DEFAULT 0,
	"SPECIFIC_CALL_ID" integer DEFAULT 0, "CallId" integer DEFAULT 0)
RETURNS SETOF rma_ticket_row LANGUAGE sql STABLE AS $$
	SELECT t.call_id, t.client_id, t.site_id, t.raised_by_person_id, coalesce(c.client_name, ''),
		coalesce(s.site_name, ''), coalesce(trim(p.forenames || ' ' || p.last_name), ''),
		t.short_description, t.full_description, t.serial_numbers, t.cust_ref, t.call_status,
		t.creationts, t.date_time_last_modified
	FROM ttcall t LEFT JOIN client c ON c.client_id = t.client_id
		LEFT JOIN site s ON s.site_id = t.site_id LEFT JOIN person p ON p.person_id = t.raised_by_person_id
	WHERE ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH")
		AND t.call_type = 'RM' AND coalesce("CLIENT_ID", 0) IN (0, t.client_id) AND coalesce("SITE_ID", 0) IN (0, t.site_id)
		AND coalesce(nullif("SPECIFIC_CALL_ID", 0), nullif("CallId", 0), "SPECIFIC_RMA", 0) IN (0, t.call_id)
	ORDER BY t.call_id DESC
$$;

-- Raises an RMA ticket (state RMAOPEN of TicketStatus.xml) for the site SITE_ID of organisation
-- CLIENT_ID; NEW_ID is its number. A copy goes to the ticket history.
CREATE OR REPLACE FUNCTION sds_insert_rma("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "RAISED_BY_PERSON_ID" integer,
	"SHORT_DESCRIPTION" text DEFAULT '', "FULL_DESCRIPTION" text DEFAULT '',
	"SERIAL_NUMBERS" varchar DEFAULT '', "CUST_REF" varchar DEFAULT '',
	OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO ttcall (agent_id, client_id, site_id, raised_by_person_id, call_type, call_status,
		short_description, full_description, serial_numbers, cust_ref)
	VALUES ("LOGIN_AGENT_ID", "CLIENT_ID", "SITE_ID", "RAISED_BY_PERSON_ID", 'RM', 'RMAOPEN',
		coalesce("SHORT_DESCRIPTION", ''), coalesce("FULL_DESCRIPTION", ''),
		left(coalesce("SERIAL_NUMBERS", ''), 250), left(coalesce("CUST_REF", ''), 20))
	RETURNING call_id INTO "NEW_ID";
	PERFORM ticket_history_add("NEW_ID", "LOGIN_PERSON_ID");
	"ERRCODE" := 0;
END
$$;

-- Updates an RMA ticket the login may see (CALL_ID, or RMA_ID as TicketDatabase names it); a field
-- left NULL keeps its value, CLIENT_ID and SITE_ID 0 too. A copy goes to the ticket history.
CREATE OR REPLACE FUNCTION sds_update_rma("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "RAISED_BY_PERSON_ID" integer DEFAULT NULL,
	"CALL_ID" integer DEFAULT NULL, "RMA_ID" integer DEFAULT NULL,
	"SHORT_DESCRIPTION" text DEFAULT NULL, "FULL_DESCRIPTION" text DEFAULT NULL,
	"SERIAL_NUMBERS" varchar DEFAULT NULL, "CUST_REF" varchar DEFAULT NULL,
	"CALL_STATUS" varchar DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
DECLARE
	id integer := coalesce("CALL_ID", "RMA_ID");
BEGIN
	UPDATE ttcall SET
		client_id = coalesce(nullif("CLIENT_ID", 0), client_id),
		site_id = coalesce(nullif("SITE_ID", 0), site_id),
		short_description = coalesce("SHORT_DESCRIPTION", short_description),
		full_description = coalesce("FULL_DESCRIPTION", full_description),
		serial_numbers = coalesce(left("SERIAL_NUMBERS", 250), serial_numbers),
		cust_ref = coalesce(left("CUST_REF", 20), cust_ref),
		call_status = coalesce(nullif("CALL_STATUS", ''), call_status),
		date_time_last_modified = now()
	WHERE call_id = id AND call_type = 'RM' AND ticket_visible(ttcall, "LOGIN_AGENT_ID",
		"LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH");
	IF FOUND THEN
		PERFORM ticket_history_add(id, "LOGIN_PERSON_ID");
		"ERRCODE" := 0;
	ELSE
		"ERRCODE" := 1;
	END IF;
END
$$;

-- The elements.
CREATE OR REPLACE FUNCTION proc_get_main_elements("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS TABLE ("ELEMENT_ID" integer, "ELEMENT_NAME" varchar) LANGUAGE sql STABLE AS $$
	SELECT element_id, element_name FROM element ORDER BY element_name
$$;

-- Product codes of the element ELEMENT_ID (0 = all), or the one SPECIFIC_PRODUCTCODE (0 = all).
CREATE OR REPLACE FUNCTION proc_get_productcodes("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"ELEMENT_ID" integer, "SPECIFIC_PRODUCTCODE" integer)
RETURNS SETOF productcode_row LANGUAGE sql STABLE AS $$
	SELECT p.productcode_id, p.element_id, e.element_name, p.product_code, p.manuf_code
	FROM productcode p JOIN element e ON e.element_id = p.element_id
	WHERE "ELEMENT_ID" IN (0, p.element_id) AND "SPECIFIC_PRODUCTCODE" IN (0, p.productcode_id)
	ORDER BY e.element_name, p.product_code
$$;

CREATE OR REPLACE FUNCTION proc_insert_productcode("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"ELEMENT_ID" integer, "PRODUCT_CODE" varchar, "MANUF_CODE" varchar DEFAULT '',
	OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	INSERT INTO productcode (element_id, product_code, manuf_code)
		VALUES ("ELEMENT_ID", left("PRODUCT_CODE", 50), left(coalesce("MANUF_CODE", ''), 50));
	SELECT 0
$$;

CREATE OR REPLACE FUNCTION proc_update_productcode("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"ELEMENT_ID" integer, "PRODUCTCODE_ID" integer, "PRODUCT_CODE" varchar, "MANUF_CODE" varchar DEFAULT '',
	OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	UPDATE productcode SET element_id = "ELEMENT_ID", product_code = left("PRODUCT_CODE", 50),
		manuf_code = left(coalesce("MANUF_CODE", ''), 50)
	WHERE productcode_id = "PRODUCTCODE_ID";
	SELECT 0
$$;

-- Warranty contracts of the organisation CLIENT_ID (0 = all of the agent).
CREATE OR REPLACE FUNCTION proc_get_contract_list("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CLIENT_ID" integer)
RETURNS SETOF rma_contract_row LANGUAGE sql STABLE AS $$
	SELECT r.contract_id, r.client_id, c.client_name, r.element_id, coalesce(e.element_name, ''),
		r.contract_name, r.warrantee_months
	FROM rma_contract r JOIN client c ON c.client_id = r.client_id
		LEFT JOIN element e ON e.element_id = r.element_id
	WHERE r.agent_id = "LOGIN_AGENT_ID" AND "CLIENT_ID" IN (0, r.client_id)
	ORDER BY c.client_name, r.contract_name
$$;

-- Warranty contracts of the organisation CLIENT_ID and element ELEMENT_ID (0 = any), or the one
-- SPECIFIC_CONTRACT (0 = all).
CREATE OR REPLACE FUNCTION proc_get_contracts("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "ELEMENT_ID" integer, "SPECIFIC_CONTRACT" integer)
RETURNS SETOF rma_contract_row LANGUAGE sql STABLE AS $$
	SELECT * FROM proc_get_contract_list("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID",
		"LOGIN_PERSON_ID", "USERAUTH", "CLIENT_ID") r
	WHERE "ELEMENT_ID" IN (0, r."ELEMENT_ID") AND "SPECIFIC_CONTRACT" IN (0, r."CONTRACT_ID")
$$;

CREATE OR REPLACE FUNCTION proc_insert_contract("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "ELEMENT_ID" integer DEFAULT 0, "CONTRACT_NAME" varchar DEFAULT '',
	"WARRANTEE_MONTHS" integer DEFAULT 12, OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	INSERT INTO rma_contract (agent_id, client_id, element_id, contract_name, warrantee_months)
		VALUES ("LOGIN_AGENT_ID", "CLIENT_ID", coalesce("ELEMENT_ID", 0),
			left(coalesce("CONTRACT_NAME", ''), 100), coalesce("WARRANTEE_MONTHS", 12))
	RETURNING contract_id, 0
$$;

CREATE OR REPLACE FUNCTION proc_update_contract("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "ELEMENT_ID" integer, "SPECIFIC_CONTRACT" integer,
	"CONTRACT_NAME" varchar DEFAULT NULL, "WARRANTEE_MONTHS" integer DEFAULT NULL,
	OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	UPDATE rma_contract SET client_id = "CLIENT_ID", element_id = "ELEMENT_ID",
		contract_name = coalesce(left("CONTRACT_NAME", 100), contract_name),
		warrantee_months = coalesce("WARRANTEE_MONTHS", warrantee_months)
	WHERE contract_id = "SPECIFIC_CONTRACT" AND agent_id = "LOGIN_AGENT_ID";
	SELECT 0
$$;

-- Purchase orders of the organisation CLIENT_ID (0 = all of the agent): the one PO_ID (0 = all),
-- STATUS '' all, '1' the open ones. ITEMS counts its shipments.
CREATE OR REPLACE FUNCTION proc_get_po_list("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "PO_ID" integer, "STATUS" varchar)
RETURNS SETOF po_row LANGUAGE sql STABLE AS $$
	SELECT o.po_id, o.client_id, c.client_name, o.status, o.created, o.last_modified,
		(SELECT count(*)::integer FROM shipment s WHERE s.po_id = o.po_id)
	FROM purchase_order o JOIN client c ON c.client_id = o.client_id
	WHERE o.agent_id = "LOGIN_AGENT_ID" AND "CLIENT_ID" IN (0, o.client_id) AND "PO_ID" IN (0, o.po_id)
		AND coalesce("STATUS", '') IN ('', o.status)
	ORDER BY o.po_id DESC
$$;

-- A new open purchase order of the organisation CLIENT_ID.
CREATE OR REPLACE FUNCTION proc_insert_purchaseorder("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CLIENT_ID" integer,
	OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	INSERT INTO purchase_order (agent_id, client_id, person_id)
		VALUES ("LOGIN_AGENT_ID", "CLIENT_ID", "LOGIN_PERSON_ID");
	SELECT 0
$$;

-- Puts the purchase order PO_ID on the organisation CLIENT_ID.
CREATE OR REPLACE FUNCTION proc_update_purchaseorder("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CLIENT_ID" integer,
	"PO_ID" integer, OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	UPDATE purchase_order SET client_id = "CLIENT_ID", last_modified = now()
	WHERE po_id = "PO_ID" AND agent_id = "LOGIN_AGENT_ID";
	SELECT 0
$$;

-- The items of a purchase order: the shipments made against it.
CREATE OR REPLACE FUNCTION proc_get_po_items("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "SPECIFIC_PO_ID" integer)
RETURNS SETOF shipment_row LANGUAGE sql STABLE AS $$
	SELECT s.shipment_id, s.client_id, s.site_id, coalesce(c.client_name, ''), coalesce(t.site_name, ''),
		s.po_id, s.reference, s.status, s.created, s.shipped_date
	FROM shipment s LEFT JOIN client c ON c.client_id = s.client_id LEFT JOIN site t ON t.site_id = s.site_id
	WHERE s.agent_id = "LOGIN_AGENT_ID" AND s.po_id = "SPECIFIC_PO_ID"
	ORDER BY s.shipment_id
$$;

-- Shipments of the organisation CLIENT_ID and site SITE_ID (0 = any): the one SHIPMENT_ID (0 = all),
-- STATUS '' all.
CREATE OR REPLACE FUNCTION proc_get_shipments("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "SHIPMENT_ID" integer, "STATUS" varchar)
RETURNS SETOF shipment_row LANGUAGE sql STABLE AS $$
	SELECT s.shipment_id, s.client_id, s.site_id, coalesce(c.client_name, ''), coalesce(t.site_name, ''),
		s.po_id, s.reference, s.status, s.created, s.shipped_date
	FROM shipment s LEFT JOIN client c ON c.client_id = s.client_id LEFT JOIN site t ON t.site_id = s.site_id
	WHERE s.agent_id = "LOGIN_AGENT_ID" AND "CLIENT_ID" IN (0, s.client_id) AND "SITE_ID" IN (0, s.site_id)
		AND "SHIPMENT_ID" IN (0, s.shipment_id) AND coalesce("STATUS", '') IN ('', s.status)
	ORDER BY s.shipment_id DESC
$$;

-- A new open shipment to the site SITE_ID of organisation CLIENT_ID.
CREATE OR REPLACE FUNCTION proc_insert_shipment("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "PO_ID" integer DEFAULT 0, "REFERENCE" varchar DEFAULT '',
	OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	INSERT INTO shipment (agent_id, client_id, site_id, po_id, reference)
		VALUES ("LOGIN_AGENT_ID", "CLIENT_ID", "SITE_ID", coalesce("PO_ID", 0),
			left(coalesce("REFERENCE", ''), 50))
	RETURNING shipment_id, 0
$$;

-- Updates a shipment; a field left NULL keeps its value.
CREATE OR REPLACE FUNCTION proc_update_shipment("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "SHIPMENT_ID" integer, "PO_ID" integer DEFAULT NULL,
	"REFERENCE" varchar DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	UPDATE shipment SET client_id = coalesce(nullif("CLIENT_ID", 0), client_id),
		site_id = coalesce(nullif("SITE_ID", 0), site_id), po_id = coalesce("PO_ID", po_id),
		reference = coalesce(left("REFERENCE", 50), reference)
	WHERE shipment_id = "SHIPMENT_ID" AND agent_id = "LOGIN_AGENT_ID";
	SELECT 0
$$;

-- A new upload of the given TYPE (SHIPMENT or RMA); NEW_ID is its id.
CREATE OR REPLACE FUNCTION proc_new_upload("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "SHIPMENT_ID" integer, "TYPE" varchar,
	OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	INSERT INTO upload (agent_id, client_id, site_id, shipment_id, person_id, type)
		VALUES ("LOGIN_AGENT_ID", "CLIENT_ID", "SITE_ID", "SHIPMENT_ID", "LOGIN_PERSON_ID",
			left(coalesce("TYPE", ''), 20))
	RETURNING upload_id, 0
$$;

-- Uploads of the site SITE_ID (0 = any): the one UPLOAD_ID (0 = all), FILTER '' all, else a STATUS.
CREATE OR REPLACE FUNCTION proc_get_uploads("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"SITE_ID" integer, "UPLOAD_ID" integer, "FILTER" varchar)
RETURNS SETOF upload_row LANGUAGE sql STABLE AS $$
	SELECT u.upload_id, u.site_id, u.shipment_id, u.type, u.status, u.created,
		(SELECT count(*)::integer FROM uploaded_elements e WHERE e.upload_id = u.upload_id)
	FROM upload u
	WHERE u.agent_id = "LOGIN_AGENT_ID" AND "SITE_ID" IN (0, u.site_id) AND "UPLOAD_ID" IN (0, u.upload_id)
		AND coalesce("FILTER", '') IN ('', u.status)
	ORDER BY u.upload_id DESC
$$;

-- Uploaded serial numbers of the login's agent in the given state, for shipments or RMAs.
CREATE OR REPLACE FUNCTION uploaded_element_list(agent integer, state varchar, rma boolean)
RETURNS SETOF uploaded_element_row LANGUAGE sql STABLE AS $$
	SELECT e.unique_id, e.upload_id, e.shipment_id, e.rma_id, coalesce(l.element_name, ''),
		coalesce(p.product_code, ''), e.serial_number, e.imie, e.status, e.committed_ts
	FROM uploaded_elements e JOIN upload u ON u.upload_id = e.upload_id
		LEFT JOIN element l ON l.element_id = e.element_id LEFT JOIN productcode p ON p.productcode_id = e.prodcode_id
	WHERE u.agent_id = agent AND e.status = state AND (coalesce(e.rma_id, 0) <> 0) = rma
	ORDER BY e.unique_id
$$;

CREATE OR REPLACE FUNCTION proc_get_pending_upload_elements("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS SETOF uploaded_element_row LANGUAGE sql STABLE AS $$
	SELECT * FROM uploaded_element_list("LOGIN_AGENT_ID", 'NEW', false)
$$;

CREATE OR REPLACE FUNCTION proc_get_shipped_elements("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS SETOF uploaded_element_row LANGUAGE sql STABLE AS $$
	SELECT * FROM uploaded_element_list("LOGIN_AGENT_ID", 'SHIPPED', false)
$$;

CREATE OR REPLACE FUNCTION proc_get_pending_rma_elements("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS SETOF uploaded_element_row LANGUAGE sql STABLE AS $$
	SELECT * FROM uploaded_element_list("LOGIN_AGENT_ID", 'NEW', true)
$$;

CREATE OR REPLACE FUNCTION proc_get_rma_elements("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar)
RETURNS SETOF uploaded_element_row LANGUAGE sql STABLE AS $$
	SELECT * FROM uploaded_element_list("LOGIN_AGENT_ID", 'RETURNED', true)
$$;

-- Corrects the serial number of a pending (NEW) uploaded element.
CREATE OR REPLACE FUNCTION proc_update_pending_sn("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"UNIQUE_ID" integer, "SERIAL_NUMBER" varchar)
RETURNS void LANGUAGE sql AS $$
	UPDATE uploaded_elements SET serial_number = left("SERIAL_NUMBER", 100)
	WHERE unique_id = "UNIQUE_ID" AND status = 'NEW'
$$;

-- Sets the status of a pending (NEW) uploaded element.
CREATE OR REPLACE FUNCTION proc_update_pending_status("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"UNIQUE_ID" integer, "STATUS" varchar)
RETURNS void LANGUAGE sql AS $$
	UPDATE uploaded_elements SET status = left("STATUS", 10)
	WHERE unique_id = "UNIQUE_ID" AND status = 'NEW'
$$;

-- Commits the pending elements of a shipment upload as shipped; the shipment becomes sent (2).
CREATE OR REPLACE FUNCTION proc_commit_pending_uploads("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "UPLOAD_ID" integer)
RETURNS void LANGUAGE sql AS $$
	UPDATE uploaded_elements SET status = 'SHIPPED', committed_ts = now()
	WHERE upload_id = "UPLOAD_ID" AND status = 'NEW';
	UPDATE upload SET status = 'COMMITTED' WHERE upload_id = "UPLOAD_ID" AND agent_id = "LOGIN_AGENT_ID";
	UPDATE shipment SET status = '2', shipped_date = now()
	WHERE shipment_id = (SELECT shipment_id FROM upload WHERE upload_id = "UPLOAD_ID")
		AND agent_id = "LOGIN_AGENT_ID";
$$;

-- Commits the pending elements of an upload as returned against the RMA ticket RMA_ID.
CREATE OR REPLACE FUNCTION proc_commit_rma_uploads("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "UPLOAD_ID" integer,
	"RMA_ID" integer)
RETURNS void LANGUAGE sql AS $$
	UPDATE uploaded_elements SET status = 'RETURNED', rma_id = "RMA_ID", committed_ts = now()
	WHERE upload_id = "UPLOAD_ID" AND status = 'NEW';
	UPDATE upload SET status = 'COMMITTED' WHERE upload_id = "UPLOAD_ID" AND agent_id = "LOGIN_AGENT_ID";
$$;
