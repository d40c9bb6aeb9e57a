-- Tables of the helpdesk database (PostgreSQL). Names are lower case; the functions return
-- them under the upper-case column names the C# code reads.

-- An agent is one helpdesk service; 100 is the primary agent.
CREATE TABLE IF NOT EXISTS agent (
	agent_id          integer PRIMARY KEY,
	agent_name        varchar(50)  NOT NULL DEFAULT '',
	agent_description varchar(100) NOT NULL DEFAULT '',
	agent_logo        varchar(100) NOT NULL DEFAULT '',
	agent_livery      varchar(20)  NOT NULL DEFAULT '',
	agent_mode        varchar(10)  NOT NULL DEFAULT '',
	support_email     varchar(50)  NOT NULL DEFAULT '',
	support_phone     varchar(50)  NOT NULL DEFAULT '',
	support_message   varchar(100) NOT NULL DEFAULT '',
	datetime_created  timestamp    NOT NULL DEFAULT now()
);

-- Organisation (client): TYPE SUPP, CUSTOMER or MANUF; STATUS ENABLED, VALID, DISABLED or DELETED.
CREATE TABLE IF NOT EXISTS client (
	client_id       serial PRIMARY KEY,
	agent_id        integer      NOT NULL REFERENCES agent,
	client_name     varchar(100) NOT NULL,
	type            varchar(10)  NOT NULL DEFAULT 'CUSTOMER',
	status          varchar(10)  NOT NULL DEFAULT 'ENABLED',
	client_language varchar(10)  NOT NULL DEFAULT 'default',
	client_timezone integer      NOT NULL DEFAULT 99,
	client_logo     text         NOT NULL DEFAULT '',
	client_skin     varchar(20)  NOT NULL DEFAULT '',
	client_options  text         NOT NULL DEFAULT '',
	created         timestamp    NOT NULL DEFAULT now()
);

-- Site of an organisation: a customer, factory or supporting organisation.
CREATE TABLE IF NOT EXISTS site (
	site_id          serial PRIMARY KEY,
	client_id        integer      NOT NULL REFERENCES client,
	site_type        varchar(10)  NOT NULL DEFAULT 'CUSTOMER',
	site_name        varchar(100) NOT NULL,
	site_status      varchar(10)  NOT NULL DEFAULT 'ENABLED',
	address          text         NOT NULL DEFAULT '',
	address2         text         NOT NULL DEFAULT '',
	address3         text         NOT NULL DEFAULT '',
	post_code        varchar(20)  NOT NULL DEFAULT '',
	switchboard      varchar(50)  NOT NULL DEFAULT '',
	site_language    varchar(10)  NOT NULL DEFAULT 'default',
	site_timezone    integer      NOT NULL DEFAULT 99,
	site_logo        text         NOT NULL DEFAULT '',
	site_skin        varchar(20)  NOT NULL DEFAULT '',
	site_options     text         NOT NULL DEFAULT '',
	default_advocate integer      NOT NULL DEFAULT 0
);

-- A person who can sign in. The password is kept as typed: the code compares it and mails it
-- back as it is. Access level NOLOGIN, SYSADM, SUPP, ADVSUPP...; profile ALL, ORG, SITE, SELF;
-- person type SUPP or CLIENT.
CREATE TABLE IF NOT EXISTS person (
	person_id                 serial PRIMARY KEY,
	client_id                 integer      NOT NULL REFERENCES client,
	site_id                   integer      NOT NULL REFERENCES site,
	username                  varchar(50)  NOT NULL,
	password                  varchar(50)  NOT NULL DEFAULT '',
	initials                  varchar(10)  NOT NULL DEFAULT '',
	forenames                 varchar(50)  NOT NULL DEFAULT '',
	last_name                 varchar(50)  NOT NULL DEFAULT '',
	e_mail_address            varchar(100) NOT NULL DEFAULT '',
	contact_phone             varchar(50)  NOT NULL DEFAULT '',
	access_level_domain_code  varchar(10)  NOT NULL DEFAULT 'NOLOGIN',
	profile_domain_code       varchar(10)  NOT NULL DEFAULT 'SELF',
	person_type_domain_code   varchar(10)  NOT NULL DEFAULT 'CLIENT',
	access_status_domain_code varchar(10)  NOT NULL DEFAULT 'ENABLED',
	use_language              varchar(10)  NOT NULL DEFAULT 'default',
	timezone_id               integer      NOT NULL DEFAULT 99,
	user_skin                 varchar(20)  NOT NULL DEFAULT '',
	user_options              text         NOT NULL DEFAULT '',
	created                   timestamp    NOT NULL DEFAULT now()
);

-- System parameters ('SP_...') and licence keys ('KEY...'); 0 ids mean every agent/client/site.
CREATE TABLE IF NOT EXISTS system_parameter (
	parameter_id    serial PRIMARY KEY,
	agent_id        integer      NOT NULL DEFAULT 0,
	client_id       integer      NOT NULL DEFAULT 0,
	site_id         integer      NOT NULL DEFAULT 0,
	parameter_name  varchar(100) NOT NULL,
	parameter_value text         NOT NULL DEFAULT ''
);
CREATE UNIQUE INDEX IF NOT EXISTS system_parameter_name
	ON system_parameter (agent_id, client_id, site_id, upper(parameter_name));

-- Notices: TYPE BCAST (whole agent), ORG (one organisation) or SITE (one site).
CREATE TABLE IF NOT EXISTS sticky_notes (
	note_id           serial PRIMARY KEY,
	agent_id          integer     NOT NULL REFERENCES agent,
	client_id         integer     NOT NULL DEFAULT 0,
	site_id           integer     NOT NULL DEFAULT 0,
	person_id         integer     NOT NULL DEFAULT 0,
	type              varchar(10) NOT NULL DEFAULT 'BCAST',
	message           text        NOT NULL DEFAULT '',
	options           varchar(100) NOT NULL DEFAULT '',
	date_time_created timestamp   NOT NULL DEFAULT now(),
	date_time_expires timestamp   NOT NULL
);

-- Every sign-in attempt; person_id is 0 when the attempt was refused.
CREATE TABLE IF NOT EXISTS access_log (
	access_id   serial PRIMARY KEY,
	agent_id    integer     NOT NULL,
	person_id   integer     NOT NULL,
	username    varchar(50) NOT NULL,
	ip_address  varchar(30) NOT NULL DEFAULT '',
	access_time timestamp   NOT NULL DEFAULT now()
);

-- Tickets of every kind: CALL_TYPE TT (trouble ticket), RM (RMA), FR, SL, MT. Status, priority and
-- class hold the domain codes of TicketStatus.xml, TicketPriority.xml and TicketClassification.xml.
-- NOTIFY_UNIT (DAYS or PERCENT), NOTIFY_A and NOTIFY_B are the jeopardy thresholds, IR_TARGET the
-- initial-response target and RES_TARGET the resolution target in minutes (0: none).
CREATE TABLE IF NOT EXISTS ttcall (
	call_id                 serial PRIMARY KEY,
	agent_id                integer      NOT NULL REFERENCES agent,
	client_id               integer      NOT NULL DEFAULT 0,
	site_id                 integer      NOT NULL DEFAULT 0,
	raised_by_person_id     integer      NOT NULL DEFAULT 0,
	assigned_to             integer      NOT NULL DEFAULT 0,
	call_type               varchar(10)  NOT NULL DEFAULT 'TT',
	call_class              varchar(10)  NOT NULL DEFAULT '',
	call_status             varchar(10)  NOT NULL DEFAULT '',
	call_priority           varchar(10)  NOT NULL DEFAULT '',
	short_description       text         NOT NULL DEFAULT '',
	full_description        text         NOT NULL DEFAULT '',
	our_ref                 varchar(20)  NOT NULL DEFAULT '',
	cust_ref                varchar(20)  NOT NULL DEFAULT '',
	serial_numbers          varchar(250) NOT NULL DEFAULT '',
	reference               text         NOT NULL DEFAULT '',
	ip_address              varchar(30)  NOT NULL DEFAULT '',
	referrer                text         NOT NULL DEFAULT '',
	email_from              text         NOT NULL DEFAULT '',
	contract_id             integer      NOT NULL DEFAULT 0,
	service_element_id      integer      NOT NULL DEFAULT 0,
	creationts              timestamp    NOT NULL DEFAULT now(),
	date_time_last_modified timestamp    NOT NULL DEFAULT now(),
	date_time_closed        timestamp,
	first_response_ts       timestamp,
	notify_unit             varchar(10)  NOT NULL DEFAULT 'PERCENT',
	notify_a                integer      NOT NULL DEFAULT 0,
	notify_b                integer      NOT NULL DEFAULT 0,
	ir_target               integer      NOT NULL DEFAULT 0,
	res_target              integer      NOT NULL DEFAULT 0
);

-- A copy of a ticket's columns each time it is raised, updated or changes state.
CREATE TABLE IF NOT EXISTS ttcall_history (
	historic_call_id serial PRIMARY KEY,
	changed_by       integer   NOT NULL DEFAULT 0,
	changed_ts       timestamp NOT NULL DEFAULT now(),
	LIKE ttcall
);

-- Notes of a ticket; NOTE_REFERENCE marks the automatic ones (JA, JB, IR) and mail.
CREATE TABLE IF NOT EXISTS support_call_notes (
	note_id               serial PRIMARY KEY,
	call_id               integer     NOT NULL REFERENCES ttcall,
	person_id             integer     NOT NULL DEFAULT 0,
	note_type             varchar(10) NOT NULL DEFAULT 'ALL',
	sub_type              varchar(10) NOT NULL DEFAULT '',
	note_text             text        NOT NULL DEFAULT '',
	note_reference        varchar(20) NOT NULL DEFAULT '',
	attachment            text        NOT NULL DEFAULT '',
	attachment_id         text        NOT NULL DEFAULT '',
	ext_link              text        NOT NULL DEFAULT '',
	hrs_effort_to_add     integer     NOT NULL DEFAULT 0,
	priority_when_noted   varchar(10) NOT NULL DEFAULT '',
	created_date_time     timestamp   NOT NULL DEFAULT now(),
	email_from            text        NOT NULL DEFAULT '',
	email_subject         text        NOT NULL DEFAULT ''
);

-- Outbound notifications waiting to be sent (STATUS WAITING, then SENT).
CREATE TABLE IF NOT EXISTS notification (
	notification_id serial PRIMARY KEY,
	agent_id        integer     NOT NULL,
	call_id         integer     NOT NULL DEFAULT 0,
	person_id       integer     NOT NULL DEFAULT 0,
	destination     varchar(10) NOT NULL DEFAULT 'EMAIL',
	email           text        NOT NULL DEFAULT '',
	sms_number      varchar(30) NOT NULL DEFAULT '',
	reason_code     varchar(20) NOT NULL DEFAULT '',
	message         text        NOT NULL DEFAULT '',
	status          varchar(10) NOT NULL DEFAULT 'WAITING',
	created         timestamp   NOT NULL DEFAULT now(),
	sent_ts         timestamp
);
