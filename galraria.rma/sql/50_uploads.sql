-- Uploads: releases (software and documents) and their element files, the download log, the
-- upload tool's leases and the key performance indicators (KPI) posted through the web service.

-- A release row: the PERMISSIONS row of a release (CATEGORY and SUB_CATEGORY 'PERMISSIONS',
-- PERMISSIONS = comma list of the SITE_IDs allowed to see it) or one element file of it
-- (FILE_PATH/FILE_NAME under the download root). STATUS queued, failed, succeeded, visible,
-- hidden or deleted.
CREATE TABLE IF NOT EXISTS releases (
	id             serial PRIMARY KEY,
	agent_id       integer      NOT NULL DEFAULT 0,
	release_string varchar(100) NOT NULL DEFAULT '',
	classification varchar(50)  NOT NULL,
	category       varchar(50)  NOT NULL DEFAULT '',
	sub_category   varchar(50)  NOT NULL DEFAULT '',
	name           text         NOT NULL DEFAULT '',
	title          text         NOT NULL DEFAULT '',
	subject        text         NOT NULL DEFAULT '',
	summary        text         NOT NULL DEFAULT '',
	status         varchar(20)  NOT NULL DEFAULT '',
	permissions    text         NOT NULL DEFAULT '',
	file_name      text         NOT NULL DEFAULT '',
	file_path      text         NOT NULL DEFAULT '',
	file_type      varchar(100) NOT NULL DEFAULT '',
	file_size      integer      NOT NULL DEFAULT 0,
	errors         text         NOT NULL DEFAULT '',
	release_date   timestamp,
	aux_info_1     text,
	aux_info_2     text,
	aux_info_3     text,
	posted_date    timestamp    NOT NULL DEFAULT now(),
	posted_by      integer      NOT NULL DEFAULT 0
);

-- One download of a release file (UPLOAD_DOWNLOAD_ID = releases.id).
CREATE TABLE IF NOT EXISTS download_log (
	log_id             serial PRIMARY KEY,
	upload_download_id integer     NOT NULL,
	agent_id           integer     NOT NULL DEFAULT 0,
	client_id          integer     NOT NULL DEFAULT 0,
	site_id            integer     NOT NULL DEFAULT 0,
	person_id          integer     NOT NULL DEFAULT 0,
	userauth           varchar(20) NOT NULL DEFAULT '',
	download_date      timestamp   NOT NULL DEFAULT now()
);

-- The release a person may upload into with the upload tool (one lease a person).
CREATE TABLE IF NOT EXISTS upload_lease (
	lease_id       serial PRIMARY KEY,
	agent_id       integer      NOT NULL DEFAULT 0,
	client_id      integer      NOT NULL DEFAULT 0,
	site_id        integer      NOT NULL DEFAULT 0,
	person_id      integer      NOT NULL,
	release_string varchar(100) NOT NULL DEFAULT '',
	classification varchar(50)  NOT NULL DEFAULT '',
	created        timestamp    NOT NULL DEFAULT now()
);

-- KPI files of a customer site, and the PERMISSIONS row holding the token a site posts with.
CREATE TABLE IF NOT EXISTS key_performance_indicator (
	id             serial PRIMARY KEY,
	client_id      integer      NOT NULL,
	site_id        integer      NOT NULL,
	content_type   text,
	file           bytea,
	token          varchar(50),
	dated          timestamp    NOT NULL DEFAULT now(),
	named          varchar(50),
	classification varchar(50)  NOT NULL DEFAULT 'kpi',
	category       varchar(50),
	permissions    varchar(100)
);

DROP TYPE IF EXISTS release_row CASCADE;
CREATE TYPE release_row AS ("ID" integer, "RELEASE_STRING" varchar, "CLASSIFICATION" varchar,
	"CATEGORY" varchar, "SUB_CATEGORY" varchar, "NAME" text, "FILE_NAME" text, "FILE_PATH" text,
	"FILE_TYPE" varchar, "FILE_SIZE" integer, "STATUS" varchar, "TITLE" text, "SUBJECT" text,
	"SUMMARY" text, "PERMISSIONS" text, "ERRORS" text, "RELEASE_DATE" timestamp,
	"POSTED_DATE" timestamp, "AUX_INFO_1" text, "AUX_INFO_2" text, "AUX_INFO_3" text);

-- True when the person is support staff (sees every release), else whether the release's
-- PERMISSIONS row lists the site.
CREATE OR REPLACE FUNCTION release_visible(login_person integer, login_site integer,
	rel_string varchar, rel_classification varchar)
RETURNS boolean LANGUAGE sql STABLE AS $$
	SELECT EXISTS (SELECT 1 FROM person WHERE person_id = login_person AND person_type_domain_code = 'SUPP')
		OR EXISTS (SELECT 1 FROM releases p WHERE p.category = 'PERMISSIONS'
			AND p.release_string = rel_string AND upper(p.classification) = upper(rel_classification)
			AND p.status <> 'deleted'
			AND login_site::text = ANY (string_to_array(replace(p.permissions, ' ', ''), ',')))
$$;

-- Releases of a classification ("" = every value of a filter, else the same value in any
-- letter case); INCLUDE_PERMISSIONS 0 leaves out the PERMISSIONS rows unless CATEGORY asks for them.
CREATE OR REPLACE FUNCTION sds_get_release_list("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"RELEASE_STRING" varchar, "CLASSIFICATION" varchar, "CATEGORY" varchar, "SUBCATEGORY" varchar,
	"INCLUDE_PERMISSIONS" integer)
RETURNS SETOF release_row LANGUAGE sql STABLE AS $$
	SELECT id, release_string, classification, category, sub_category, name, file_name, file_path,
		file_type, file_size, status, title, subject, summary, permissions, errors, release_date,
		posted_date, aux_info_1, aux_info_2, aux_info_3
	FROM releases
	WHERE coalesce("RELEASE_STRING", '') IN ('', release_string)
		AND (coalesce("CLASSIFICATION", '') = '' OR upper(classification) = upper("CLASSIFICATION"))
		AND (coalesce("CATEGORY", '') = '' OR upper(category) = upper("CATEGORY"))
		AND (coalesce("SUBCATEGORY", '') = '' OR upper(sub_category) = upper("SUBCATEGORY"))
		AND ("INCLUDE_PERMISSIONS" = 1 OR category <> 'PERMISSIONS' OR upper("CATEGORY") = 'PERMISSIONS')
		AND release_visible("LOGIN_PERSON_ID", "LOGIN_SITE_ID", release_string, classification)
	ORDER BY release_string, category = 'PERMISSIONS' DESC, category, id
$$;

-- One release row by id.
CREATE OR REPLACE FUNCTION sds_get_release("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "RELEASE_ID" integer)
RETURNS SETOF release_row LANGUAGE sql STABLE AS $$
	SELECT id, release_string, classification, category, sub_category, name, file_name, file_path,
		file_type, file_size, status, title, subject, summary, permissions, errors, release_date,
		posted_date, aux_info_1, aux_info_2, aux_info_3
	FROM releases
	WHERE id = "RELEASE_ID"
		AND release_visible("LOGIN_PERSON_ID", "LOGIN_SITE_ID", release_string, classification)
$$;

-- RESULT is the number of PERMISSIONS rows (releases) with this release string and
-- classification (any letter case).
CREATE OR REPLACE FUNCTION sds_check_release_string("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "RELEASE_STRING" varchar, "CLASSIFICATION" varchar,
	OUT "RESULT" integer, OUT "ERRCODE" integer)
LANGUAGE sql STABLE AS $$
	SELECT count(*)::integer, 0 FROM releases
	WHERE category = 'PERMISSIONS' AND release_string = "RELEASE_STRING"
		AND upper(classification) = upper("CLASSIFICATION")
$$;

-- Adds a release row (a release's PERMISSIONS row or one of its element files); NEW_RELEASE_ID
-- is its id.
CREATE OR REPLACE FUNCTION sds_insert_upload_with_auxinfo("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "RELEASE_STRING" varchar, "CLASSIFICATION" varchar, "CATEGORY" varchar,
	"SUB_CATEGORY" varchar, "NAME" varchar, "TITLE" varchar, "SUBJECT" varchar, "SUMMARY" varchar,
	"STATUS" varchar, "PERMISSIONS" varchar, "FILE_NAME" varchar, "FILE_TYPE" varchar,
	"FILE_SIZE" integer, "ERRORS" varchar, "RELEASE_DATE" timestamp DEFAULT NULL,
	"FILE_PATH" varchar DEFAULT NULL, "AUX_INFO_1" varchar DEFAULT NULL,
	"AUX_INFO_2" varchar DEFAULT NULL, "AUX_INFO_3" varchar DEFAULT NULL,
	OUT "NEW_RELEASE_ID" integer, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO releases (agent_id, release_string, classification, category, sub_category, name,
		title, subject, summary, status, permissions, file_name, file_path, file_type, file_size,
		errors, release_date, aux_info_1, aux_info_2, aux_info_3, posted_by)
	VALUES ("LOGIN_AGENT_ID", coalesce("RELEASE_STRING", ''), "CLASSIFICATION",
		coalesce("CATEGORY", ''), coalesce("SUB_CATEGORY", ''), coalesce("NAME", ''),
		coalesce("TITLE", ''), coalesce("SUBJECT", ''), coalesce("SUMMARY", ''),
		coalesce("STATUS", ''), coalesce("PERMISSIONS", ''), coalesce("FILE_NAME", ''),
		coalesce("FILE_PATH", ''), coalesce("FILE_TYPE", ''), coalesce("FILE_SIZE", 0),
		coalesce("ERRORS", ''), "RELEASE_DATE", "AUX_INFO_1", "AUX_INFO_2", "AUX_INFO_3",
		"LOGIN_PERSON_ID")
	RETURNING id INTO "NEW_RELEASE_ID";
	"ERRCODE" := 0;
END
$$;

CREATE OR REPLACE FUNCTION sds_insert_upload("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"RELEASE_STRING" varchar, "CLASSIFICATION" varchar, "CATEGORY" varchar, "SUB_CATEGORY" varchar,
	"NAME" varchar, "TITLE" varchar, "SUBJECT" varchar, "SUMMARY" varchar, "STATUS" varchar,
	"PERMISSIONS" varchar, "FILE_NAME" varchar, "FILE_TYPE" varchar, "FILE_SIZE" integer,
	"ERRORS" varchar, "RELEASE_DATE" timestamp DEFAULT NULL, "FILE_PATH" varchar DEFAULT NULL,
	OUT "NEW_RELEASE_ID" integer, OUT "ERRCODE" integer)
LANGUAGE sql AS $$
	SELECT * FROM sds_insert_upload_with_auxinfo("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID",
		"LOGIN_SITE_ID", "LOGIN_PERSON_ID", "USERAUTH", "RELEASE_STRING", "CLASSIFICATION",
		"CATEGORY", "SUB_CATEGORY", "NAME", "TITLE", "SUBJECT", "SUMMARY", "STATUS", "PERMISSIONS",
		"FILE_NAME", "FILE_TYPE", "FILE_SIZE", "ERRORS", "RELEASE_DATE", "FILE_PATH")
$$;

-- Updates a release row. FILE_NAME '*' keeps the file; else it is "path/name", split here into
-- FILE_PATH and FILE_NAME as the insert keeps them.
CREATE OR REPLACE FUNCTION sds_update_upload_with_auxinfo("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "RELEASE_ID" integer, "RELEASE_STRING" varchar, "CLASSIFICATION" varchar,
	"CATEGORY" varchar, "SUB_CATEGORY" varchar, "NAME" varchar, "TITLE" varchar,
	"SUBJECT" varchar, "SUMMARY" varchar, "STATUS" varchar, "PERMISSIONS" varchar,
	"FILE_NAME" varchar, "FILE_TYPE" varchar, "FILE_SIZE" integer, "ERRORS" varchar DEFAULT NULL,
	"RELEASE_DATE" timestamp DEFAULT NULL, "AUX_INFO_1" varchar DEFAULT NULL,
	"AUX_INFO_2" varchar DEFAULT NULL, "AUX_INFO_3" varchar DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE releases SET release_string = coalesce("RELEASE_STRING", ''),
		classification = "CLASSIFICATION", category = coalesce("CATEGORY", ''),
		sub_category = coalesce("SUB_CATEGORY", ''), name = coalesce("NAME", ''),
		title = coalesce("TITLE", ''), subject = coalesce("SUBJECT", ''),
		summary = coalesce("SUMMARY", ''), status = coalesce("STATUS", ''),
		permissions = coalesce("PERMISSIONS", ''), file_type = coalesce("FILE_TYPE", ''),
		file_size = coalesce("FILE_SIZE", 0), errors = coalesce("ERRORS", ''),
		release_date = "RELEASE_DATE", aux_info_1 = "AUX_INFO_1", aux_info_2 = "AUX_INFO_2",
		aux_info_3 = "AUX_INFO_3"
	WHERE id = "RELEASE_ID";
	IF coalesce("FILE_NAME", '*') <> '*' THEN
		UPDATE releases SET file_name = substring("FILE_NAME" from '[^/]*$'),
			file_path = coalesce(substring("FILE_NAME" from '^(.*/)'), '')
		WHERE id = "RELEASE_ID";
	END IF;
	"ERRCODE" := 0;
END
$$;

CREATE OR REPLACE FUNCTION sds_update_upload("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "RELEASE_ID" integer,
	"RELEASE_STRING" varchar, "CLASSIFICATION" varchar, "CATEGORY" varchar,
	"SUB_CATEGORY" varchar, "NAME" varchar, "TITLE" varchar, "SUBJECT" varchar, "SUMMARY" varchar,
	"STATUS" varchar, "PERMISSIONS" varchar, "FILE_NAME" varchar, "FILE_TYPE" varchar,
	"FILE_SIZE" integer, "ERRORS" varchar DEFAULT NULL, "RELEASE_DATE" timestamp DEFAULT NULL,
	OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	-- the aux values are kept
	PERFORM sds_update_upload_with_auxinfo("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID",
		"LOGIN_PERSON_ID", "USERAUTH", "RELEASE_ID", "RELEASE_STRING", "CLASSIFICATION",
		"CATEGORY", "SUB_CATEGORY", "NAME", "TITLE", "SUBJECT", "SUMMARY", "STATUS", "PERMISSIONS",
		"FILE_NAME", "FILE_TYPE", "FILE_SIZE", "ERRORS", "RELEASE_DATE", r.aux_info_1,
		r.aux_info_2, r.aux_info_3)
	FROM releases r WHERE r.id = "RELEASE_ID";
	"ERRCODE" := 0;
END
$$;

-- Sets the status (deleted / visible) of every row of the release NODE and of the releases
-- under it (NODE followed by '.', '_' or '/').
CREATE OR REPLACE FUNCTION sds_update_upload_node_data("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "NODE" varchar, "CLASSIFICATION" varchar, "STATUS" varchar,
	OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	UPDATE releases SET status = "STATUS"
	WHERE upper(classification) = upper("CLASSIFICATION")
		AND (release_string = "NODE" OR left(release_string, length("NODE") + 1)
			IN ("NODE" || '.', "NODE" || '_', "NODE" || '/'));
	"ERRCODE" := 0;
END
$$;

-- Logs a download by a login, or (AGENT_ID given, USERAUTH ANONYMOUS) without one.
CREATE OR REPLACE FUNCTION sds_log_download_entry("LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar,
	"UPLOAD_DOWNLOAD_ID" integer, "LOGIN_AGENT_ID" integer DEFAULT NULL,
	"AGENT_ID" integer DEFAULT NULL, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	INSERT INTO download_log (upload_download_id, agent_id, client_id, site_id, person_id, userauth)
	VALUES ("UPLOAD_DOWNLOAD_ID", coalesce("LOGIN_AGENT_ID", "AGENT_ID", 0), "LOGIN_CLIENT_ID",
		"LOGIN_SITE_ID", "LOGIN_PERSON_ID", left(coalesce("USERAUTH", ''), 20));
	"ERRCODE" := 0;
END
$$;

-- The downloads of a release (DOWNLOAD_ID 0 = all), newest first.
CREATE OR REPLACE FUNCTION sds_list_download_log("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "DOWNLOAD_ID" integer)
RETURNS TABLE ("DOWNLOAD_DATE" timestamp, "USERNAME" varchar, "REALNAME" text,
	"CLIENT_NAME" varchar, "SITE_NAME" varchar, "RELEASE_ID" integer, "RELEASE_STRING" varchar,
	"FILE_NAME" text)
LANGUAGE sql STABLE AS $$
	SELECT d.download_date, coalesce(p.username, d.userauth),
		coalesce(trim(p.forenames || ' ' || p.last_name), ''), coalesce(c.client_name, ''),
		coalesce(s.site_name, ''), r.id, r.release_string, r.file_name
	FROM download_log d JOIN releases r ON r.id = d.upload_download_id
		LEFT JOIN person p ON p.person_id = d.person_id
		LEFT JOIN client c ON c.client_id = d.client_id LEFT JOIN site s ON s.site_id = d.site_id
	WHERE "DOWNLOAD_ID" IN (0, d.upload_download_id)
	ORDER BY d.download_date DESC, d.log_id DESC
$$;

-- The login's upload lease: the release it may upload into with the upload tool.
CREATE OR REPLACE FUNCTION sds_insert_upload_lease("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, "RELEASE_STRING" varchar, "CLASSIFICATION" varchar, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	DELETE FROM upload_lease WHERE person_id = "LOGIN_PERSON_ID";
	INSERT INTO upload_lease (agent_id, client_id, site_id, person_id, release_string, classification)
	VALUES ("LOGIN_AGENT_ID", "LOGIN_CLIENT_ID", "LOGIN_SITE_ID", "LOGIN_PERSON_ID",
		coalesce("RELEASE_STRING", ''), coalesce("CLASSIFICATION", ''));
	"ERRCODE" := 0;
END
$$;

CREATE OR REPLACE FUNCTION sds_get_upload_lease("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar)
RETURNS TABLE ("RELEASE_STRING" varchar, "CLASSIFICATION" varchar, "CREATED" timestamp)
LANGUAGE sql STABLE AS $$
	SELECT release_string, classification, created FROM upload_lease
	WHERE person_id = "LOGIN_PERSON_ID" ORDER BY created DESC
$$;

CREATE OR REPLACE FUNCTION sds_delete_upload_lease("LOGIN_AGENT_ID" integer,
	"LOGIN_CLIENT_ID" integer, "LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer,
	"USERAUTH" varchar, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	DELETE FROM upload_lease WHERE person_id = "LOGIN_PERSON_ID";
	"ERRCODE" := 0;
END
$$;

-- A web document release (AUX_INFO_1 user name, AUX_INFO_2 password, AUX_INFO_3 address) when
-- the credentials are its own.
CREATE OR REPLACE FUNCTION sds_get_web_document("USERNAME" varchar, "PASSWORD" varchar,
	"RELEASE_ID" integer)
RETURNS SETOF release_row LANGUAGE sql STABLE AS $$
	SELECT id, release_string, classification, category, sub_category, name, file_name, file_path,
		file_type, file_size, status, title, subject, summary, permissions, errors, release_date,
		posted_date, aux_info_1, aux_info_2, aux_info_3
	FROM releases
	WHERE id = "RELEASE_ID" AND upper(classification) = 'WEB.DOCUMENT' AND status <> 'deleted'
		AND aux_info_1 = "USERNAME" AND aux_info_2 = "PASSWORD"
$$;

-- KPI rows with their organisation and site (IdField 0 = all); other than support staff see
-- those of their own site.
CREATE OR REPLACE FUNCTION sds_kpi_list("LOGIN_AGENT_ID" integer, "LOGIN_CLIENT_ID" integer,
	"LOGIN_SITE_ID" integer, "LOGIN_PERSON_ID" integer, "USERAUTH" varchar, "IdField" integer)
RETURNS TABLE ("ID" integer, "CLIENT_ID" integer, "SITE_ID" integer, "CLIENT_NAME" varchar,
	"SITE_NAME" varchar, "CATEGORY" varchar, "POSTED_DATE" timestamp, "NAMED" varchar,
	"TOKEN" varchar, "CONTENT_TYPE" text, "PERMISSIONS" varchar, "CLASSIFICATION" varchar)
LANGUAGE sql STABLE AS $$
	SELECT k.id, k.client_id, k.site_id, c.client_name, s.site_name, k.category, k.dated, k.named,
		k.token, k.content_type, k.permissions, k.classification
	FROM key_performance_indicator k JOIN client c ON c.client_id = k.client_id
		JOIN site s ON s.site_id = k.site_id
	WHERE "IdField" IN (0, k.id)
		AND (k.site_id = "LOGIN_SITE_ID" OR EXISTS (SELECT 1 FROM person
			WHERE person_id = "LOGIN_PERSON_ID" AND person_type_domain_code = 'SUPP'))
	ORDER BY c.client_name, s.site_name, k.category = 'PERMISSIONS' DESC, k.dated
$$;

-- The site and organisation of a token (CATEGORY PERMISSIONS: the rows that hand it out).
CREATE OR REPLACE FUNCTION get_key_performance_indicators("TOKEN" varchar, "CATEGORY" varchar)
RETURNS TABLE ("SITE_ID" integer, "CLIENT_ID" integer)
LANGUAGE sql STABLE AS $$
	SELECT site_id, client_id FROM key_performance_indicator
	WHERE token = "TOKEN" AND category = "CATEGORY"
$$;

CREATE OR REPLACE FUNCTION insert_key_performance_indicator("SiteId" integer, "ClientId" integer,
	"ContentType" varchar, "File" bytea, "Token" varchar, "Dated" timestamp, "Named" varchar,
	"Classification" varchar, "Category" varchar, "Permissions" varchar, OUT "ERRCODE" integer)
LANGUAGE plpgsql AS $$
BEGIN
	-- a site has one PERMISSIONS row: posting it again replaces its token and permissions
	UPDATE key_performance_indicator SET token = "Token", dated = "Dated", permissions = "Permissions"
	WHERE "Category" = 'PERMISSIONS' AND category = 'PERMISSIONS' AND client_id = "ClientId"
		AND site_id = "SiteId";
	IF NOT FOUND THEN
		INSERT INTO key_performance_indicator (client_id, site_id, content_type, file, token, dated,
			named, classification, category, permissions)
		VALUES ("ClientId", "SiteId", "ContentType", "File", "Token", "Dated", "Named",
			"Classification", "Category", "Permissions");
	END IF;
	"ERRCODE" := 0;
END
$$;

