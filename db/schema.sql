-- The project's own schema on PostgreSQL. Each Oracle package is a schema; its procedures are
-- PL/pgSQL functions whose OUT parameters carry the procedure's outputs (a cursor as refcursor).

-- MADA settlement entries: listed, submitted, approved and deleted by the Monthly Settlement page,
-- and written to the settlement (GL) file by SettlProcessor once approved.
CREATE TABLE mada_settl_entry (
    entry_id     serial PRIMARY KEY,
    settl_date   varchar(6) NOT NULL,             -- yyMMdd
    file_number  numeric NOT NULL,
    event_code   varchar(20) NOT NULL,
    description  varchar(200),
    gl_account   varchar(30),
    branch_code  varchar(10),
    debit_amt    numeric(18,2) NOT NULL DEFAULT 0,
    credit_amt   numeric(18,2) NOT NULL DEFAULT 0,
    currency     varchar(3) NOT NULL DEFAULT 'SAR',
    narrative    varchar(200),
    status       varchar(20) NOT NULL DEFAULT 'Entered',
    auto_entry   char(1) NOT NULL DEFAULT 'Y',
    cs_gl_code   varchar(3),                      -- 001 submitted, 008 rejected, 002 approved
    gl_file_name varchar(100)
);

CREATE SCHEMA mada_settl;

-- The date's approved entries for the settlement file; p_status is "Successful" or the reason.
CREATE FUNCTION mada_settl.fetch_entries(p_settl_date varchar, OUT p_res_code numeric, OUT p_res_msg varchar,
                                         OUT p_output refcursor, OUT p_status varchar) AS $$
BEGIN
    OPEN p_output FOR
        SELECT settl_date, file_number, event_code, gl_account, branch_code, currency, debit_amt, credit_amt, description
          FROM mada_settl_entry WHERE settl_date = p_settl_date AND cs_gl_code = '002' ORDER BY entry_id;
    IF EXISTS (SELECT 1 FROM mada_settl_entry WHERE settl_date = p_settl_date AND cs_gl_code = '002') THEN
        p_res_code := 0; p_res_msg := 'Successful'; p_status := 'Successful';
    ELSE
        p_res_code := 1; p_res_msg := 'No approved entries for ' || p_settl_date; p_status := p_res_msg;
    END IF;
END $$ LANGUAGE plpgsql;

-- Records the settlement file's name against the date's approved entries.
CREATE FUNCTION mada_settl.update_file_name(p_settl_date varchar, v_file_name varchar, OUT p_status varchar) AS $$
BEGIN
    UPDATE mada_settl_entry SET gl_file_name = v_file_name WHERE settl_date = p_settl_date AND cs_gl_code = '002';
    p_status := 'Successful';
END $$ LANGUAGE plpgsql;

-- Funds-transfer messages sent over MQ (LanneRo.InsertSentMsg) and their replies (UpdtMsgRsp).
CREATE SEQUENCE mq_msg_seq;
CREATE TABLE mq_msg (
    msg_rquid    varchar(20) PRIMARY KEY,
    record_date  varchar(8),
    status       varchar(20),
    service_name varchar(30),
    timeout      varchar(10),
    msg_to_send  varchar(2000),
    msg_received varchar(4000),
    received_at  timestamp
);

CREATE SCHEMA mqprocessor;

-- Stores the received message on the row of that id: 0 when a row was updated, else 1.
CREATE FUNCTION mqprocessor.updtmsgrsp(p_msgreuid varchar, p_rcvdmsg varchar, OUT p_res_code numeric) AS $$
BEGIN
    UPDATE mq_msg SET msg_received = p_rcvdmsg, received_at = now() WHERE msg_rquid = p_msgreuid;
    p_res_code := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$ LANGUAGE plpgsql;

-- Card-scheme clearing file loader (EJCSLoader): job control, process log, and the sample
-- scheme's tables. Rows go temp -> clearing (main) -> transactions (the fetch procedure).
CREATE TABLE application_job (
    job_name   varchar(50) PRIMARY KEY,
    status     varchar(10) NOT NULL,               -- RUNNING, ENDED
    proc_date  varchar(6),
    file_name  varchar(200),
    start_time timestamp,
    end_time   timestamp,
    end_msg    varchar(500)
);
CREATE TABLE channels_process_log (
    file_number       numeric NOT NULL,
    channel           numeric NOT NULL,
    file_date         varchar(6),
    file_id           varchar(200) NOT NULL,
    processing_status varchar(3) NOT NULL,          -- 001 in process, 002 processed, 003 failed
    total_records     numeric,
    records_loaded    numeric,
    records_rejected  numeric,
    start_time        timestamp,
    end_time          timestamp
);
CREATE SEQUENCE mada_cs_file_seq;
CREATE TABLE mada_cs_temp (
    file_number numeric NOT NULL,
    card_number varchar(19),
    txn_date    varchar(6),
    amount      numeric(14,2),
    currency    varchar(3),
    auth_code   varchar(6),
    terminal_id varchar(8)
);
CREATE TABLE mada_cs_clearing (LIKE mada_cs_temp);
CREATE TABLE mada_cs_txn (LIKE mada_cs_temp);

CREATE SCHEMA mada_cs;

-- Moves the file's rows from the clearing table on to the transactions table.
CREATE FUNCTION mada_cs.fetch_clearing(p_file_number numeric, OUT p_res_code numeric, OUT p_res_msg varchar, OUT p_status varchar) AS $$
BEGIN
    INSERT INTO mada_cs_txn SELECT * FROM mada_cs_clearing WHERE file_number = p_file_number;
    DELETE FROM mada_cs_clearing WHERE file_number = p_file_number;
    p_res_code := 0; p_res_msg := 'Successful'; p_status := 'Successful';
END $$ LANGUAGE plpgsql;
