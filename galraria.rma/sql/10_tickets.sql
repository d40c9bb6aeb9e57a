-- Tickets and their notes: the functions of TicketDatabase's ticket and note methods
-- and the per-ticket response chart. Statuses, priorities and classes are the codes of
-- TicketStatus.xml, TicketPriority.xml and TicketClassification.xml; a ticket is closed when
-- its status is one of the CLOSED, RMACLOSED or FRCLOSED category (CLOSED, RMACLOSED, FRCLOSED).
-- A login sees the tickets of its agent within its profile (USERAUTH): ALL (or a system
-- login's '') every one, ORG its organisation's, SITE its site's, SELF those it raised.

-- One row per ticket with the names and figures the callers read: TT_AGE and METRIC_A in
-- minutes; JEOPARDY in NOTIFY_UNIT: for PERCENT the share of the resolution target (RES_TARGET,
-- minutes) used so far, for DAYS the days left to it; 0 when the ticket has no target.
CREATE OR REPLACE VIEW ticket_view AS
	SELECT t.call_id, t.agent_id, t.client_id, t.site_id, t.raised_by_person_id, t.assigned_to,
		t.call_type, t.call_class, t.call_status, t.call_priority, t.short_description,
		t.full_description, t.our_ref, t.cust_ref, t.serial_numbers, t.reference, t.ip_address,
		t.referrer, t.email_from, t.contract_id, t.service_element_id, t.creationts,
		t.date_time_last_modified, t.date_time_closed, t.first_response_ts, t.notify_unit, t.notify_a,
		t.notify_b, t.ir_target, t.res_target,
		coalesce(trim(r.forenames || ' ' || r.last_name), '') AS salutation,
		coalesce(s.site_name, '') AS location_name,
		coalesce(c.client_name, '') AS organisation,
		coalesce(trim(a.forenames || ' ' || a.last_name), '') AS assigned_to_name,
		(extract(epoch FROM coalesce(t.date_time_closed, now()) - t.creationts) / 60)::integer AS tt_age,
		(extract(epoch FROM coalesce(t.first_response_ts, now()) - t.creationts) / 60)::integer AS metric_a,
		CASE WHEN t.res_target = 0 THEN 0
			WHEN t.notify_unit = 'PERCENT'
				THEN (extract(epoch FROM coalesce(t.date_time_closed, now()) - t.creationts) / 60 * 100 / t.res_target)::integer
			ELSE floor(extract(epoch FROM t.creationts + t.res_target * interval '1 minute' - now()) / 86400)::integer
		END AS jeopardy
	FROM ttcall t
		LEFT JOIN person r ON r.person_id = t.raised_by_person_id
		LEFT JOIN site s ON s.site_id = t.site_id
		LEFT JOIN client c ON c.client_id = t.client_id
		LEFT JOIN person a ON a.person_id = t.assigned_to;

-- Whether a login (agent, organisation, site, person, profile) may see a ticket.
CREATE OR REPLACE FUNCTION ticket_visible(t ttcall, a_agent integer, a_client integer,
	a_site integer, a_person integer, a_profile varchar)
RETURNS boolean LANGUAGE sql STABLE AS $$
	SELECT t.agent_id = a_agent AND CASE upper(coalesce(a_profile, ''))
		WHEN 'ORG' THEN t.client_id = a_client
		WHEN 'SITE' THEN t.site_id = a_site
		WHEN 'SELF' THEN t.raised_by_person_id = a_person
		ELSE true END
$$;

CREATE OR REPLACE FUNCTION ticket_closed(a_status varchar)
RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
	SELECT upper(a_status) IN ('CLOSED', 'RMACLOSED', 'FRCLOSED')
$$;

-- Copies a ticket as it now is into its history.
CREATE OR REPLACE FUNCTION ticket_history_add(a_call integer, a_person integer)
RETURNS void LANGUAGE sql AS $$
	INSERT INTO ttcall_history (changed_by, call_id, agent_id, client_id, site_id, raised_by_person_id,
		assigned_to, call_type, call_class, call_status, call_priority, short_description,
		full_description, our_ref, cust_ref, serial_numbers, reference, ip_address, referrer, email_from,
		contract_id, service_element_id, creationts, date_time_last_modified, date_time_closed,
		first_response_ts, notify_unit, notify_a, notify_b, ir_target, res_target)
	SELECT a_person, t.call_id, t.agent_id, t.client_id, t.site_id, t.raised_by_person_id,
		t.assigned_to, t.call_type, t.call_class, t.call_status, t.call_priority, t.short_description,
		t.full_description, t.our_ref, t.cust_ref, t.serial_numbers, t.reference, t.ip_address,
		t.referrer, t.email_from, t.contract_id, t.service_element_id, t.creationts,
		t.date_time_last_modified, t.date_time_closed, t.first_response_ts, t.notify_unit, t.notify_a,
		t.notify_b, t.ir_target, t.res_target
	FROM ttcall t WHERE t.call_id = a_call
$$;

DROP TYPE IF EXISTS ticket_row CASCADE;
CREATE TYPE ticket_row AS ("CALL_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer,
	"RAISED_BY_PERSON_ID" integer, "ASSIGNED_TO" integer, "CALL_TYPE" varchar, "CALL_CLASS" varchar,
	"CALL_STATUS" varchar, "CALL_PRIORITY" varchar, "SHORT_DESCRIPTION" text, "FULL_DESCRIPTION" text,
	"OUR_REF" varchar, "CUST_REF" varchar, "SERIAL_NUMBERS" varchar, "REFERENCE" text,
	"CONTRACT_ID" integer, "SERVICE_ELEMENT_ID" integer, "DATE_TIME_RAISED" timestamp,
	"DATE_TIME_LAST_MODIFIED" timestamp, "DATE_TIME_CLOSED" timestamp, "SALUTATION" text,
	"LOCATION_NAME" varchar, "ORGANISATION" varchar, "ASSIGNED_TO_NAME" text, "TT_AGE" integer,
	"JEOPARDY" integer, "NOTIFY_UNIT" varchar, "NOTIFY_A" integer, "NOTIFY_B" integer,
	"IR_TARGET" integer, "RES_TARGET" integer, "METRIC_A" integer);

CREATE OR REPLACE FUNCTION ticket_rows()
RETURNS SETOF ticket_row LANGUAGE sql STABLE AS $$
	SELECT call_id, client_id, site_id, raised_by_person_id, assigned_to, call_type, call_class,
		call_status, call_priority, short_description, full_description, our_ref, cust_ref,
		serial_numbers, reference, contract_id, service_element_id, creationts,
		date_time_last_modified, date_time_closed, salutation, location_name, organisation,
		assigned_to_name, tt_age, jeopardy, notify_unit, notify_a, notify_b, ir_target, res_target,
		metric_a
	FROM ticket_view
$$;

-- The tickets a list shows. 0, '' and a date of 1900-01-01 or before mean no filter; so does a
-- before-date of 2020-01-01, the open upper bound PollForStateChanges passes. CallStatus:
-- JOBS-ACTIV (not closed), JOBS-NEW (NEW), JOBS-ALLOC (not closed, assigned to the login),
-- JOBS-CLOSE (closed), JOBS-ESC (ESC), JOBS-DEF (DEFERRED), RMA-ACTIV / RMA-CLOSE (RMA tickets not closed / closed), JOBS-ALL or '' (all). AuxFilter is a
-- list of call types ("TT,RM,FR,"); Keyword, when given, must be in the summary, the detail or a
-- note. SORT-DATE lists the newest first, anything else by ticket number.
CREATE OR REPLACE FUNCTION sds_get_ticket_list_textsearch("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CallId" integer, "AssignedTo" integer, "RaisedBy" integer, "SiteId" integer, "ClientId" integer,
	"CallStatus" varchar, "OrderedBy" varchar, "BeforeDate" timestamp, "AfterDate" timestamp,
	"ModAfterDate" timestamp, "OpenBeforeDate" timestamp, "OurRef" varchar, "CustRef" varchar,
	"CallType" varchar, "CallClass" varchar, "SerialNumber" varchar, "AuxFilter" varchar,
	"Keyword" varchar)
RETURNS SETOF ticket_row LANGUAGE sql STABLE AS $$
	SELECT r.* FROM ticket_rows() r JOIN ttcall t ON t.call_id = r."CALL_ID"
	WHERE ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH")
		AND "CallId" IN (0, t.call_id) AND "AssignedTo" IN (0, t.assigned_to)
		AND "RaisedBy" IN (0, t.raised_by_person_id) AND "SiteId" IN (0, t.site_id)
		AND "ClientId" IN (0, t.client_id)
		AND CASE upper(coalesce("CallStatus", ''))
			WHEN 'JOBS-ACTIV' THEN NOT ticket_closed(t.call_status)
			WHEN 'JOBS-NEW' THEN t.call_status = 'NEW'
			WHEN 'JOBS-ALLOC' THEN NOT ticket_closed(t.call_status) AND t.assigned_to = "LOGIN_PERSON_ID"
			WHEN 'JOBS-CLOSE' THEN ticket_closed(t.call_status)
			WHEN 'JOBS-ESC' THEN t.call_status = 'ESC'
			WHEN 'JOBS-DEF' THEN t.call_status = 'DEFERRED'
			WHEN 'RMA-ACTIV' THEN t.call_type = 'RM' AND NOT ticket_closed(t.call_status)
			WHEN 'RMA-CLOSE' THEN t.call_type = 'RM' AND ticket_closed(t.call_status)
			ELSE true END
		AND (coalesce("BeforeDate", '1900-01-01') <= '1900-01-01' OR "BeforeDate" = '2020-01-01'
			OR t.creationts < "BeforeDate")
		AND (coalesce("AfterDate", '1900-01-01') <= '1900-01-01' OR t.creationts >= "AfterDate")
		AND (coalesce("ModAfterDate", '1900-01-01') <= '1900-01-01' OR t.date_time_last_modified >= "ModAfterDate")
		AND (coalesce("OpenBeforeDate", '1900-01-01') <= '1900-01-01' OR "OpenBeforeDate" = '2020-01-01'
			OR t.creationts < "OpenBeforeDate")
		AND coalesce("OurRef", '') IN ('', t.our_ref) AND coalesce("CustRef", '') IN ('', t.cust_ref)
		AND coalesce("CallType", '') IN ('', t.call_type) AND coalesce("CallClass", '') IN ('', t.call_class)
		AND (coalesce("SerialNumber", '') = '' OR t.serial_numbers ILIKE '%' || "SerialNumber" || '%')
		AND (coalesce("AuxFilter", '') = '' OR t.call_type = ANY (string_to_array("AuxFilter", ',')))
		AND (coalesce("Keyword", '') = '' OR t.short_description ILIKE '%' || "Keyword" || '%'
			OR t.full_description ILIKE '%' || "Keyword" || '%'
			OR EXISTS (SELECT 1 FROM support_call_notes n WHERE n.call_id = t.call_id
				AND n.note_text ILIKE '%' || "Keyword" || '%'))
	ORDER BY CASE WHEN upper("OrderedBy") = 'SORT-DATE' THEN t.creationts END DESC, t.call_id DESC
$$;

CREATE OR REPLACE FUNCTION sds_get_ticket_list("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CallId" integer, "AssignedTo" integer, "RaisedBy" integer, "SiteId" integer, "ClientId" integer,
	"CallStatus" varchar, "OrderedBy" varchar, "BeforeDate" timestamp, "AfterDate" timestamp,
	"ModAfterDate" timestamp, "OpenBeforeDate" timestamp, "OurRef" varchar, "CustRef" varchar,
	"CallType" varchar, "CallClass" varchar, "SerialNumber" varchar, "AuxFilter" varchar)
RETURNS SETOF ticket_row LANGUAGE sql STABLE AS $$
	SELECT * FROM sds_get_ticket_list_textsearch("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID",
		"LOGIN_PERSON_ID", "USERAUTH", "CallId", "AssignedTo", "RaisedBy", "SiteId", "ClientId",
		"CallStatus", "OrderedBy", "BeforeDate", "AfterDate", "ModAfterDate", "OpenBeforeDate", "OurRef",
		"CustRef", "CallType", "CallClass", "SerialNumber", "AuxFilter", '')
$$;

-- One ticket the login may see.
CREATE OR REPLACE FUNCTION sds_get_ticket("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "SPECIFIC_CALL_ID" integer)
RETURNS SETOF ticket_row LANGUAGE sql STABLE AS $$
	SELECT r.* FROM ticket_rows() r JOIN ttcall t ON t.call_id = r."CALL_ID"
	WHERE t.call_id = "SPECIFIC_CALL_ID"
		AND ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH")
$$;

-- The key ids of one ticket the login may see.
CREATE OR REPLACE FUNCTION sds_get_ticket_key_values("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "SPECIFIC_CALL_ID" integer)
RETURNS TABLE ("CALL_ID" integer, "CLIENT_ID" integer, "SITE_ID" integer, "RAISED_BY_PERSON_ID" integer,
	"ASSIGNED_TO" integer, "CONTRACT_ID" integer, "SERVICE_ELEMENT_ID" integer)
LANGUAGE sql STABLE AS $$
	SELECT t.call_id, t.client_id, t.site_id, t.raised_by_person_id, t.assigned_to, t.contract_id,
		t.service_element_id
	FROM ttcall t WHERE t.call_id = "SPECIFIC_CALL_ID"
		AND ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH")
$$;

DROP TYPE IF EXISTS historic_ticket_row CASCADE;
CREATE TYPE historic_ticket_row AS ("HISTORIC_CALL_ID" integer, "CHANGED_TS" timestamp,
	"CHANGED_BY_NAME" text, "CALL_ID" integer, "CALL_TYPE" varchar, "CALL_CLASS" varchar,
	"CALL_STATUS" varchar, "CALL_PRIORITY" varchar, "SHORT_DESCRIPTION" text, "FULL_DESCRIPTION" text,
	"OUR_REF" varchar, "CUST_REF" varchar, "SERIAL_NUMBERS" varchar, "ASSIGNED_TO" integer,
	"DATE_TIME_RAISED" timestamp, "DATE_TIME_LAST_MODIFIED" timestamp);

-- The history of a ticket: the copy HISTORIC_CALL_ID, or (0) every copy, newest first, with who
-- made the change and when.
CREATE OR REPLACE FUNCTION sds_get_historic_ticket("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "SPECIFIC_CALL_ID" integer,
	"HISTORIC_CALL_ID" integer)
RETURNS SETOF historic_ticket_row LANGUAGE sql STABLE AS $$
	SELECT h.historic_call_id, h.changed_ts, coalesce(trim(p.forenames || ' ' || p.last_name), ''),
		h.call_id, h.call_type, h.call_class, h.call_status, h.call_priority, h.short_description,
		h.full_description, h.our_ref, h.cust_ref, h.serial_numbers, h.assigned_to, h.creationts,
		h.date_time_last_modified
	FROM ttcall_history h JOIN ttcall t ON t.call_id = h.call_id
		LEFT JOIN person p ON p.person_id = h.changed_by
	WHERE h.call_id = "SPECIFIC_CALL_ID" AND sds_get_historic_ticket."HISTORIC_CALL_ID" IN (0, h.historic_call_id)
		AND ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH")
	ORDER BY h.historic_call_id DESC
$$;

-- Raises a ticket for the organisation, site and person given; status NEW, type TT and
-- priority 10 unless given. NEW_ID is its number.
CREATE OR REPLACE FUNCTION sds_insert_tt("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CLIENT_ID" integer,
	"SITE_ID" integer, "RAISED_BY_PERSON_ID" integer, "SHORT_DESCRIPTION" varchar DEFAULT NULL,
	"FULL_DESCRIPTION" varchar DEFAULT NULL, "CALL_PRIORITY" varchar DEFAULT NULL,
	"CALL_CLASS" varchar DEFAULT NULL, "CALL_TYPE" varchar DEFAULT NULL,
	"CALL_STATUS" varchar DEFAULT NULL, "ASSIGNED_TO" integer DEFAULT NULL,
	"OUR_REF" varchar DEFAULT NULL, "CUST_REF" varchar DEFAULT NULL,
	"SERIAL_NUMBERS" varchar DEFAULT NULL, "REFERENCE" varchar DEFAULT NULL,
	OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO ttcall (agent_id, client_id, site_id, raised_by_person_id, assigned_to, call_type,
		call_class, call_status, call_priority, short_description, full_description, our_ref,
		cust_ref, serial_numbers, reference)
	VALUES ("LOGIN_AGENT_ID", "CLIENT_ID", "SITE_ID", "RAISED_BY_PERSON_ID", coalesce("ASSIGNED_TO", 0),
		coalesce(nullif("CALL_TYPE", ''), 'TT'), coalesce("CALL_CLASS", ''),
		coalesce(nullif("CALL_STATUS", ''), 'NEW'), coalesce(nullif("CALL_PRIORITY", ''), '10'),
		coalesce("SHORT_DESCRIPTION", ''), coalesce("FULL_DESCRIPTION", ''), coalesce("OUR_REF", ''),
		coalesce("CUST_REF", ''), coalesce("SERIAL_NUMBERS", ''), coalesce("REFERENCE", ''))
	RETURNING call_id INTO "NEW_ID";
	PERFORM ticket_history_add("NEW_ID", "LOGIN_PERSON_ID");
	"ERRCODE" := 0;
END
$$;

-- Changes the fields given (NULL keeps a field) of a ticket the login may see.
CREATE OR REPLACE FUNCTION sds_update_tt("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CLIENT_ID" integer,
	"SITE_ID" integer, "RAISED_BY_PERSON_ID" integer, "CALL_ID" integer,
	"SHORT_DESCRIPTION" varchar DEFAULT NULL, "FULL_DESCRIPTION" varchar DEFAULT NULL,
	"CALL_PRIORITY" varchar DEFAULT NULL, "CALL_CLASS" varchar DEFAULT NULL,
	"CALL_TYPE" varchar DEFAULT NULL, "ASSIGNED_TO" integer DEFAULT NULL,
	"OUR_REF" varchar DEFAULT NULL, "CUST_REF" varchar DEFAULT NULL,
	"SERIAL_NUMBERS" varchar DEFAULT NULL, "REFERENCE" varchar DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE ttcall t SET
		client_id = coalesce(nullif("CLIENT_ID", 0), t.client_id),
		site_id = coalesce(nullif("SITE_ID", 0), t.site_id),
		raised_by_person_id = coalesce(nullif("RAISED_BY_PERSON_ID", 0), t.raised_by_person_id),
		short_description = coalesce("SHORT_DESCRIPTION", t.short_description),
		full_description = coalesce("FULL_DESCRIPTION", t.full_description),
		call_priority = coalesce(nullif("CALL_PRIORITY", ''), t.call_priority),
		call_class = coalesce("CALL_CLASS", t.call_class),
		call_type = coalesce(nullif("CALL_TYPE", ''), t.call_type),
		assigned_to = coalesce("ASSIGNED_TO", t.assigned_to),
		our_ref = coalesce("OUR_REF", t.our_ref), cust_ref = coalesce("CUST_REF", t.cust_ref),
		serial_numbers = coalesce("SERIAL_NUMBERS", t.serial_numbers),
		reference = coalesce("REFERENCE", t.reference),
		date_time_last_modified = now()
	WHERE t.call_id = "CALL_ID"
		AND ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH");
	IF NOT FOUND THEN
		"ERRCODE" := 1;
		RETURN;
	END IF;
	PERFORM ticket_history_add("CALL_ID", "LOGIN_PERSON_ID");
	"ERRCODE" := 0;
END
$$;

-- Puts a ticket the login may see in another state (the same or no state changes nothing);
-- closing it stamps the closing time, and the first change of a NEW ticket stamps its first
-- response.
CREATE OR REPLACE FUNCTION sds_update_state_tt("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CALL_ID" integer,
	"CALL_STATUS" varchar, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE ttcall t SET call_status = "CALL_STATUS", date_time_last_modified = now(),
		date_time_closed = CASE WHEN ticket_closed("CALL_STATUS") THEN now() END,
		first_response_ts = coalesce(t.first_response_ts, CASE WHEN "CALL_STATUS" <> 'NEW' THEN now() END)
	WHERE t.call_id = "CALL_ID" AND coalesce("CALL_STATUS", '') NOT IN ('', t.call_status)
		AND ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH");
	IF NOT FOUND THEN
		"ERRCODE" := 1;
		RETURN;
	END IF;
	PERFORM ticket_history_add("CALL_ID", "LOGIN_PERSON_ID");
	"ERRCODE" := 0;
END
$$;

-- A ticket posted without a login (web form): raised for the agent by nobody, status NEW.
-- NEW_ID is its number.
CREATE OR REPLACE FUNCTION sds_post_tt("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "SUMMARY" varchar,
	"DETAIL" varchar, "REFERENCE" varchar, "IPADDRESS" varchar, "REFERRER" varchar,
	OUT "NEW_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO ttcall (agent_id, call_status, call_priority, short_description, full_description,
		reference, ip_address, referrer)
	VALUES ("LOGIN_AGENT_ID", 'NEW', '10', coalesce("SUMMARY", ''), coalesce("DETAIL", ''),
		coalesce("REFERENCE", ''), left(coalesce("IPADDRESS", ''), 30), coalesce("REFERRER", ''))
	RETURNING call_id INTO "NEW_ID";
	PERFORM ticket_history_add("NEW_ID", 0);
	"ERRCODE" := 0;
END
$$;

-- The notes of a ticket the login may see, oldest first; TO_DATE (text, '' = none) keeps those
-- made before it. REALNAME is the author's name.
DROP TYPE IF EXISTS job_note_row CASCADE;
CREATE TYPE job_note_row AS ("NOTE_ID" integer, "CALL_ID" integer, "NOTE_TEXT" text,
	"REALNAME" text, "NOTE_TYPE" varchar, "SUB_TYPE" varchar, "ATTACHMENT" text, "EXT_LINK" text,
	"HRS_EFFORT_TO_ADD" integer, "CREATED_DATE_TIME" timestamp, "NOTE_REFERENCE" varchar,
	"PERSON_ID" integer);

CREATE OR REPLACE FUNCTION job_note_rows(a_agent integer, a_client integer, a_site integer,
	a_person integer, a_profile varchar, a_call integer)
RETURNS SETOF job_note_row LANGUAGE sql STABLE AS $$
	SELECT n.note_id, n.call_id, n.note_text, coalesce(trim(p.forenames || ' ' || p.last_name), ''),
		n.note_type, n.sub_type, n.attachment, n.ext_link, n.hrs_effort_to_add, n.created_date_time,
		n.note_reference, n.person_id
	FROM support_call_notes n JOIN ttcall t ON t.call_id = n.call_id
		LEFT JOIN person p ON p.person_id = n.person_id
	WHERE n.call_id = a_call AND ticket_visible(t, a_agent, a_client, a_site, a_person, a_profile)
	ORDER BY n.created_date_time, n.note_id
$$;

CREATE OR REPLACE FUNCTION sds_get_job_notes("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CALL_ID" integer,
	"TO_DATE" varchar)
RETURNS SETOF job_note_row LANGUAGE sql STABLE AS $$
	SELECT * FROM job_note_rows("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID",
		"USERAUTH", "CALL_ID") n
	WHERE coalesce("TO_DATE", '') = '' OR n."CREATED_DATE_TIME" < "TO_DATE"::timestamp
$$;

-- One note of a ticket the login may see.
CREATE OR REPLACE FUNCTION sds_get_job_note("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CLIENT_ID" integer,
	"SITE_ID" integer, "CALL_ID" integer, "NOTE_ID" integer)
RETURNS SETOF job_note_row LANGUAGE sql STABLE AS $$
	SELECT * FROM job_note_rows("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID",
		"USERAUTH", "CALL_ID") n
	WHERE n."NOTE_ID" = sds_get_job_note."NOTE_ID"
$$;

-- Adds a note by the login to a ticket it may see (type ALL unless given; ATTACHMENT the name of
-- the file saved beside it) and marks the ticket modified. NOTE_ID is the new note's id, 0 if
-- the ticket is not there.
CREATE OR REPLACE FUNCTION sds_create_job_note("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CallId" integer,
	"NOTE_TEXT" varchar DEFAULT NULL, "NOTE_TYPE" varchar DEFAULT NULL, "SUB_TYPE" varchar DEFAULT NULL,
	"ATTACHMENT" varchar DEFAULT NULL, "EXT_LINK" varchar DEFAULT NULL,
	"HRS_EFFORT_TO_ADD" integer DEFAULT NULL, OUT "NOTE_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE ttcall t SET date_time_last_modified = now()
	WHERE t.call_id = "CallId"
		AND ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH");
	IF NOT FOUND THEN
		"NOTE_ID" := 0;
		"ERRCODE" := 1;
		RETURN;
	END IF;
	INSERT INTO support_call_notes (call_id, person_id, note_type, sub_type, note_text, attachment,
		ext_link, hrs_effort_to_add, priority_when_noted)
	SELECT "CallId", "LOGIN_PERSON_ID", coalesce(nullif("NOTE_TYPE", ''), 'ALL'), coalesce("SUB_TYPE", ''),
		coalesce("NOTE_TEXT", ''), coalesce("ATTACHMENT", ''), coalesce("EXT_LINK", ''),
		coalesce("HRS_EFFORT_TO_ADD", 0), t.call_priority
	FROM ttcall t WHERE t.call_id = "CallId"
	RETURNING note_id INTO "NOTE_ID";
	"ERRCODE" := 0;
END
$$;

-- Changes the fields given (NULL keeps a field) of a note of a ticket the login may see.
CREATE OR REPLACE FUNCTION sds_update_job_note("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "CLIENT_ID" integer,
	"SITE_ID" integer, "CALL_ID" integer, "NOTE_ID" integer, "NOTE_TEXT" varchar DEFAULT NULL,
	"NOTE_TYPE" varchar DEFAULT NULL, "SUB_TYPE" varchar DEFAULT NULL,
	"ATTACHMENT" varchar DEFAULT NULL, "EXT_LINK" varchar DEFAULT NULL,
	"HRS_EFFORT_TO_ADD" integer DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE support_call_notes n SET
		note_text = coalesce("NOTE_TEXT", n.note_text),
		note_type = coalesce(nullif("NOTE_TYPE", ''), n.note_type),
		sub_type = coalesce("SUB_TYPE", n.sub_type),
		attachment = coalesce(nullif("ATTACHMENT", ''), n.attachment),
		ext_link = coalesce("EXT_LINK", n.ext_link),
		hrs_effort_to_add = coalesce("HRS_EFFORT_TO_ADD", n.hrs_effort_to_add)
	FROM ttcall t
	WHERE n.note_id = "NOTE_ID" AND n.call_id = "CALL_ID" AND t.call_id = n.call_id
		AND ticket_visible(t, "LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH");
	"ERRCODE" := CASE WHEN FOUND THEN 0 ELSE 1 END;
END
$$;

-- Response times of one ticket: for each note after it was raised (INFO notes left out) the
-- days (Y) since the ticket was raised or since the note before. LABEL is the note's time.
CREATE OR REPLACE FUNCTION sds_graph_response_times_single_tt("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"CLIENT_ID" integer, "SITE_ID" integer, "CALL_ID" integer, "PERSON_ID" integer)
RETURNS TABLE ("LABEL" text, "X" integer, "Y" double precision) LANGUAGE sql STABLE AS $$
	SELECT to_char(n."CREATED_DATE_TIME", 'YYYY-MM-DD HH24:MI'),
		(row_number() OVER (ORDER BY n."CREATED_DATE_TIME", n."NOTE_ID"))::integer,
		(extract(epoch FROM n."CREATED_DATE_TIME" - coalesce(lag(n."CREATED_DATE_TIME")
			OVER (ORDER BY n."CREATED_DATE_TIME", n."NOTE_ID"), t.creationts)) / 86400)::double precision
	FROM job_note_rows("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID",
		"USERAUTH", "CALL_ID") n JOIN ttcall t ON t.call_id = n."CALL_ID"
	WHERE n."NOTE_TYPE" <> 'INFO'
	ORDER BY 2
$$;
