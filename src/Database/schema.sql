create table alert_send_log (
    asl_id int identity(1,1) primary key,
    asl_ash_id int,
    asl_log_type nvarchar(10),
    asl_sender nvarchar(200),
    asl_valid_mobile_email nvarchar(max),
    asl_invalid_mobile_email nvarchar(max),
    asl_dnd_mobile_email nvarchar(max),
    asl_email_subject nvarchar(max),
    asl_mobile_email_content nvarchar(max),
    asl_status int,
    asl_status_log nvarchar(max),
    asl_sms_mail_config_id int,
    asl_request_system nvarchar(100),
    asl_script_argument_value nvarchar(max)
);

create table alert_dnd_number_list (
    adnl_number nvarchar(20)
);

create table alert_sms_api (
    asa_id int primary key,
    asa_name nvarchar(100),
    asa_URL nvarchar(500),
    asa_unicode_support bit,
    asa_msg_uicode_to_hexa bit,
    asa_webclient_method nvarchar(10),
    asa_unicode_add_represent_text bit,
    asa_convert_urlencode bit,
    asa_responce_sucess_status nvarchar(100),
    asa_signature nvarchar(500)
);

create table alert_sms_api_argument_setting (
    asaas_id int primary key,
    asaas_asa_id int,
    asaas_api_caption nvarchar(100),
    asaas_api_key nvarchar(100),
    asaas_api_key_value nvarchar(500),
    asaas_api_ignore_unicode_message bit,
    asaas_is_unicode_key bit
);

create table mailconfig (
    mail_id int primary key,
    mail_serverid int,
    mail_smtp nvarchar(200),
    mail_port int,
    mail_Enablessl int,
    mail_fromemail nvarchar(200),
    mail_password nvarchar(200),
    mail_default int
);

create table WebOrder_Server_Setting (
    woss_active int
);

create table api_3Party_setting (
    a3s_id int primary key,
    a3s_name nvarchar(100),
    a3s_active int
);

create table salesorder_header (
    soh_seqno int,
    soh_companyid int,
    soh_tranyear int,
    soh_webapiid int,
    soh_weborderno nvarchar(50),
    soh_billdate datetime,
    soh_billmode int
);

create table salesorder_adjdtl (
    soa_orderseqno int,
    soa_ordertranyear int,
    soa_ordercmpid int
);

create table online_order_save_log (
    oosl_api_id int,
    oosl_order_no nvarchar(50),
    oosl_modified_date datetime
);
