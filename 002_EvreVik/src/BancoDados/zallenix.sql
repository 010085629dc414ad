-- Schema of the program's PostgreSQL database.
-- Configura_oesBanco creates the role zallenix and the database, then runs this file inside that
-- database with "psql -U zallenix -d <database> -f zallenix.sql". So the file creates no database
-- and no role and connects nowhere; everything goes into the public schema of the current database.
-- Tables hold the columns that the program's SQL names, typed as the code reads and writes them.
-- The SQLite tables (ConfigGerais, vesao_db, TelaContasReceber, TelaContasPagar, ConfigImpressao,
-- LogErrosOP) live in the local SQLite file and are not here.

SET client_encoding = 'UTF8';

-- The program writes and filters dates as day.month.year texts and keeps its database in the
-- DateStyle it switches to on a date error (cad_clifor): the database this script runs in gets it.
DO $$
BEGIN
    EXECUTE format('ALTER DATABASE %I SET datestyle = %L', current_database(), 'ISO, DMY');
END;
$$;

-- Sequences the code calls by name without a table column of that name.
CREATE SEQUENCE sequenc_cod_prod;
CREATE SEQUENCE aux_pag_local_id_local_pag_seq;

CREATE TABLE aux_banco (
    id_banco serial PRIMARY KEY,
    banco_site text,
    boleto_homologado boolean DEFAULT false,
    codigo_banco text,
    descricao text,
    pix_url_consulta_periodo text,
    pix_url_consulta_receb text,
    pix_url_token text,
    preferencial boolean DEFAULT false
);

CREATE TABLE aux_banco_carteira (
    id_carteira serial PRIMARY KEY,
    cod_carteira text,
    codigo_banco text,
    nome_carteira text,
    num_carteira text
);

CREATE TABLE aux_credito_imposto (
    cofins boolean,
    icms boolean,
    icms_st boolean,
    id integer,
    ipi boolean,
    pis boolean
);

CREATE SEQUENCE tabela_desconto_id_desc_seq;

CREATE TABLE aux_desconto (
    id_desc integer NOT NULL DEFAULT nextval('tabela_desconto_id_desc_seq') PRIMARY KEY,
    valor numeric
);

ALTER SEQUENCE tabela_desconto_id_desc_seq OWNED BY aux_desconto.id_desc;

CREATE TABLE aux_estados (
    cod_ibge integer,
    consulta_nfc text,
    consulta_nfce_homo text,
    icms_uf numeric,
    id integer,
    iest text,
    nome text,
    sigla text,
    site_sintegra text
);

CREATE TABLE aux_metodpag (
    ativo boolean DEFAULT true,
    canal_alfa integer,
    codigo_banco text,
    cor_primaria text,
    descricao text,
    id_metodo integer PRIMARY KEY,
    preferencial boolean DEFAULT false,
    tecla_atalho text,
    user_canal_alfa integer,
    user_cor_prim text
);

CREATE TABLE aux_ordem_pcp (
    id_ordem integer,
    id_pai integer,
    id_prod integer,
    qtd_usado numeric
);

CREATE TABLE aux_prazo_pagamento (
    id serial PRIMARY KEY,
    desc_prazo text,
    dias_entre_parc smallint,
    qtd_parcela smallint
);

CREATE TABLE aux_ssl_mac (
    id serial PRIMARY KEY,
    mac text
);

CREATE TABLE aux_zallenix (
    comprado varchar(100),
    data_ultima_modificacao timestamp,
    dias_backup integer,
    faz_backup boolean,
    id smallint,
    qtd_maq smallint,
    tipo_versao text,
    ultimo_backup timestamp,
    verif_ssl_net integer,
    versao_app text,
    versao_banco smallint,
    versao_ibpt text
);

CREATE TABLE banco_contas (
    id serial PRIMARY KEY,
    agencia_cod text,
    agencia_digito text,
    api_chave text,
    api_id_cliente text,
    api_segredo text,
    boleto_dias_negativar integer,
    boleto_dias_protesto integer,
    boleto_negativar boolean,
    boleto_perc_juros_dia numeric,
    boleto_perc_multa numeric,
    boleto_protestar boolean,
    cnab integer,
    cod_banco text,
    cod_cliente text,
    cod_cliente_dig text,
    conta_digito text,
    conta_num text,
    id_carteira integer,
    nosso_numero integer,
    nosso_numero_max integer,
    num_seq_arq_rem integer,
    operacao_conta_posto text,
    taxa_add numeric,
    tipo_ambiente integer,
    titulo_aceite text,
    usar_api boolean
);

CREATE TABLE banco_movimentos (
    id serial PRIMARY KEY,
    ano text DEFAULT date_part('year', now()),
    codigo_banco text,
    data_movimento timestamp,
    desc_movimento text,
    id_titulo integer,
    mes smallint DEFAULT date_part('month', now()),
    tipo_movimento text,
    valor numeric
);

CREATE TABLE banco_pix (
    id serial PRIMARY KEY,
    benficiario text,
    chave text,
    cidade text,
    client_id text,
    client_secret text,
    flg_consulta_pix boolean,
    flg_usar_pdv boolean,
    id_banco_contas integer,
    tipo_chave text
);

CREATE TABLE cad_clifor (
    cidade text,
    codigo_clifor text,
    cpf_cnpj text,
    id integer,
    inscrestadual text,
    logradouro text,
    nome_clifor text,
    tipo text,
    uf text
);

CREATE TABLE cad_comissao_rep (
    id serial PRIMARY KEY,
    comissao numeric,
    id_clifor integer,
    id_representante integer
);

CREATE TABLE central_impostos (
    id smallint,
    onde text,
    pecentual numeric,
    tipo text
);

CREATE TABLE cfop (
    aplicacao text,
    cfopentrada integer,
    codigo integer,
    descricao text,
    id integer,
    status text,
    tipo integer
);

CREATE TABLE cidades (
    cod_estado integer,
    cod_ibge integer,
    est_ibge text,
    nom_municipio text
);

CREATE TABLE clifor (
    id_clifor serial PRIMARY KEY,
    abc text DEFAULT '',
    bairro text DEFAULT '',
    cad_cliente boolean DEFAULT false,
    cad_fornecedor boolean DEFAULT false,
    cad_funcionario boolean DEFAULT false,
    cad_representante boolean DEFAULT false,
    cad_transportador boolean DEFAULT false,
    carteira integer,
    cep text DEFAULT '',
    cfop integer,
    cidade text DEFAULT '',
    cnpj_cpf text,
    codcidade integer DEFAULT 0,
    complemento text DEFAULT '',
    cont_contab integer,
    crc_contador text,
    criado_modificado text DEFAULT '',
    crt integer,
    data_nascto timestamp,
    datacadastro timestamp DEFAULT now(),
    default_pagtofrete integer DEFAULT 0,
    desconto_modo text,
    estadocivil text,
    filiacao_mae text,
    filiacao_pai text,
    id_prazopagamento integer,
    id_representante integer,
    identidade text,
    ind_escala text,
    ind_ie_dest integer,
    ind_pres smallint,
    indfinal integer DEFAULT 0,
    inscricao_ci text DEFAULT '',
    inscricao_municipal text,
    lgpd_aceite boolean,
    lgpd_protocolo text,
    limitedecredito numeric DEFAULT 0,
    logradouro text DEFAULT '',
    mediavendas numeric DEFAULT 0,
    nat_operacao text,
    nfe_crtribut integer DEFAULT 0,
    nfse_incentivocultural boolean DEFAULT false,
    nfse_regimeespecial integer DEFAULT 0,
    nomefantasia text DEFAULT '',
    numero text DEFAULT '',
    placa_transp text,
    placauf_transp text,
    prazoentrega integer DEFAULT 0,
    ramoatividade integer,
    razaosocial text,
    repre_dia_fechamento integer DEFAULT 0,
    repre_dia_vcto integer DEFAULT 0,
    sitcadastro text DEFAULT '',
    tabela_desconto numeric,
    tipojuridico text DEFAULT '',
    tit_ultimopgto text,
    transp_rntc text,
    transportadorpadrao integer,
    uf text DEFAULT '',
    uf_ibge integer,
    usar_ccorrente boolean DEFAULT false,
    valor_cashback numeric DEFAULT 0,
    www text
);

CREATE TABLE clifor_banco (
    id serial PRIMARY KEY
);

CREATE TABLE clifor_cashback (
    cnpj_cpf text,
    valor_cashback numeric DEFAULT 0
);

CREATE TABLE clifor_cnpf_autorizado_nfe (
    id serial PRIMARY KEY,
    cnpj_cpf text,
    id_clifor integer
);

CREATE TABLE clifor_email (
    id_email serial PRIMARY KEY,
    ativo text DEFAULT 'S',
    e_contato text,
    e_id_setor integer,
    e_setor text,
    email text,
    email_nfe boolean,
    id_clifor integer
);

CREATE TABLE clifor_fone (
    id_fone serial PRIMARY KEY,
    codtipofone integer,
    ddd text,
    f_contato text,
    f_setor integer,
    id_clifor integer,
    numerofone text
);

CREATE TABLE clifor_insc_estadual (
    id serial PRIMARY KEY,
    id_clifor integer,
    insc_estadual text,
    uf text
);

CREATE TABLE clifor_servico (
    id serial PRIMARY KEY,
    alicota_iss numeric,
    codcidade integer,
    id_clifor integer,
    id_servico integer,
    uf text,
    unidade text,
    valor_desconto numeric,
    valor_servico numeric
);

CREATE TABLE cnae (
    ativo boolean,
    descricao text,
    id integer PRIMARY KEY
);

CREATE TABLE config_gerais (
    aceita_quebra_produ boolean,
    caminho_foto_pet text,
    casas_decimal smallint,
    csc_token text,
    csc_token_homo text,
    custom_msg_cupom text,
    download_nfe boolean,
    email_env_nfe text,
    email_nfe_senha text,
    env_obs_pedido_orc_nfe boolean,
    env_obs_pedido_serv_nfe boolean,
    formato text,
    habilit_cashback boolean,
    id smallint,
    id_csc smallint,
    id_csc_homo smallint,
    infcpl text,
    logo bytea,
    margem_venda text,
    nfce_xml_indsinc smallint,
    nfe_4_0 boolean,
    nfe_xml_indsinc smallint,
    nfs_canhoto smallint,
    op_wifi boolean,
    opcao_impresao_cupom smallint,
    pdv_hab_filtro_forne boolean,
    pdv_recalcula_peso boolean,
    permitir_venda_estoq_zerado boolean,
    prc_acrecimo_crediario numeric,
    prc_cashback numeric,
    prc_juro_atraso numeric,
    prc_multa_atraso numeric,
    prod_cod_estruturado boolean,
    qtd_itens_custo smallint,
    qtd_zeros_num_seq integer,
    ramo_atividade text,
    tipo_comercio smallint,
    tipo_cupom smallint,
    token_ibpt text,
    tpamb smallint,
    tpamb_nfse smallint,
    verificar_cfop_entrada boolean,
    vrl_minimo_opcao_cupom numeric
);

CREATE TABLE conta_contabil (
    id serial PRIMARY KEY,
    codigo_conta text,
    descricao text,
    grupo_aux boolean,
    grupo_pai boolean DEFAULT false,
    id_pai integer,
    pode_excluir boolean DEFAULT true,
    preferencial boolean,
    prefixo smallint,
    sequencial smallint,
    status boolean DEFAULT true
);

CREATE TABLE cst_icms (
    cst text,
    desc_uso text,
    descricao text,
    ex_sublimite boolean,
    pdv boolean,
    situacao text,
    uso text
);

CREATE TABLE cst_ipi (
    codigo text,
    descricao text
);

CREATE TABLE cst_pis_cofins (
    codigo text,
    descricao text
);

CREATE TABLE email_smtp (
    id serial PRIMARY KEY,
    habilita_ssl boolean,
    porta integer,
    smtp text,
    use_default_credentials boolean
);

CREATE TABLE empresa_setores (
    id_setor smallint,
    setor text
);

CREATE SEQUENCE estoque_id_seq;

CREATE TABLE estoque (
    id integer NOT NULL DEFAULT nextval('estoque_id_seq') PRIMARY KEY,
    id_ax integer,
    id_prod integer,
    qtd numeric
);

ALTER SEQUENCE estoque_id_seq OWNED BY estoque.id;

CREATE TABLE estoque_almoxarifado (
    descricao text,
    id_ax integer,
    permi_alterar boolean,
    sigla text
);

CREATE TABLE estoque_movimentos (
    id_movimento serial PRIMARY KEY,
    data_ajuste timestamp DEFAULT now(),
    id_ax integer,
    id_nfe integer,
    id_ordem_produ integer,
    id_prod integer,
    id_user integer,
    por text,
    qtd numeric,
    tipo_ajuste text,
    tipo_mov text
);

CREATE TABLE estoque_prod_reservado (
    id serial PRIMARY KEY,
    id_nf_prod integer,
    id_nfe integer,
    id_nfse integer,
    id_pedido integer,
    id_prod integer,
    id_user integer,
    producao_auxiliar boolean,
    qtd numeric
);

CREATE TABLE estoque_sucata (
    data timestamp,
    id serial PRIMARY KEY,
    id_prod integer,
    id_user integer,
    qtd numeric
);

CREATE TABLE estoque_terceiros_controle (
    devolvido boolean DEFAULT false,
    id_clifor integer,
    id_nfe_entrada integer,
    id_nfe_saida integer,
    id_prod integer,
    id_prod_nfe_entrada integer,
    qtd numeric,
    tipo_movimento text,
    unidade text
);

CREATE TABLE estoque_treceiros_cfop (
    cfop integer,
    id integer,
    perguntar boolean,
    tipo_cfop text
);

CREATE TABLE extensao_arq (
    id serial PRIMARY KEY,
    extensao text
);

CREATE TABLE falcon_telas (
    cod_tela text,
    descricao text,
    grupo_pai boolean,
    id_pai integer,
    id_telas integer,
    tem_filhos boolean
);

CREATE TABLE filial (
    codigo_emp text,
    codigo_filial text,
    serie_forvenda text
);

CREATE TABLE fnc_bandeira_cartao (
    id serial PRIMARY KEY,
    bandeira text,
    id_banco_contas integer,
    status text DEFAULT 'A',
    taxa_c numeric,
    taxa_d numeric,
    tecla_atalho text
);

CREATE TABLE hist_preco_venda_cliente (
    id serial PRIMARY KEY,
    data timestamp DEFAULT now(),
    id_clifor integer,
    id_prod integer,
    usuario integer,
    valor_anterior numeric,
    valor_atual numeric
);

CREATE TABLE ibpt (
    chave text,
    codigo text,
    estadual numeric,
    id integer,
    municipal numeric,
    nacionafederal numeric
);

CREATE TABLE listaporlinha (
    codauxiliar text,
    codauxiliarpai text,
    idlistporlinha bigint,
    marcadodel boolean,
    prcvenda text,
    prcvendaavista numeric,
    qtdevenda text
);

CREATE TABLE listinha (
    codauxiliar text,
    descricao text,
    id integer
);

CREATE TABLE log_erros (
    id_erro serial PRIMARY KEY,
    erro text,
    funcao text,
    transmitido boolean DEFAULT false
);

CREATE TABLE log_erros_op (
    id serial PRIMARY KEY,
    data timestamp,
    erro text,
    num_op integer
);

CREATE TABLE ncm_cest (
    aliq_ipi text,
    aliqestadual numeric,
    aliqimp numeric,
    aliqmunicipal numeric,
    aliqnac numeric,
    cest text,
    descricao text,
    ex text,
    ind_escala text,
    item text,
    ncm text,
    segmento text,
    situacao text
);

CREATE TABLE nfe_cabecalho (
    id serial PRIMARY KEY,
    aut_desc text,
    c_dv smallint,
    canc_nseqevento integer DEFAULT 0,
    carta_correcao text,
    carta_nseqevento integer DEFAULT 0,
    cfop_nf integer,
    chave_nfe text,
    cnf text,
    cobr_nfat text,
    cobr_vdesc numeric,
    cobr_vliq numeric,
    cobr_vorig numeric,
    comissao numeric DEFAULT 0,
    csc_token text,
    cuf integer,
    data_emissao timestamp,
    data_saida timestamp,
    desc_cfop text,
    dest_bairro text,
    dest_cep text,
    dest_cidade text,
    dest_cnpj_cpf text,
    dest_complemento text,
    dest_cpais integer,
    dest_email text,
    dest_fone text,
    dest_ibge integer,
    dest_ie text,
    dest_im text,
    dest_logradouro text,
    dest_nome_fantasia text,
    dest_numero text,
    dest_razao_social text,
    dest_uf text,
    dest_xpais text,
    dhrecbto timestamp,
    emi_bairro text,
    emi_cep text,
    emi_cidade text,
    emi_cnae integer,
    emi_cnpj text,
    emi_complemento text,
    emi_crt integer,
    emi_email text,
    emi_fone text,
    emi_ibge integer,
    emi_idpais integer,
    emi_ie text,
    emi_iest text,
    emi_im text,
    emi_logradouro text,
    emi_num text,
    emi_uf text,
    emi_xfantasia text,
    emi_xnome text,
    emi_xpais text,
    fin_nfe text,
    id_csc integer,
    id_dest smallint,
    id_destinatario integer,
    id_lote integer,
    id_representante integer,
    id_usuario integer,
    ind_final smallint,
    ind_ie_dest smallint,
    ind_pres smallint,
    indpag smallint,
    infadfisco text,
    infcpl text,
    modelo smallint,
    nat_operacao text,
    nprot text,
    num_nfce integer,
    num_nfe bigint,
    num_reserv boolean DEFAULT false,
    obs_duplicata text,
    operador text DEFAULT '',
    pdv_nome_cliente text,
    pdv_tipo text,
    qrcode text,
    ref_nfe text,
    serie integer,
    serie_nfce integer,
    status text DEFAULT 'D',
    tem_pagamento boolean DEFAULT false,
    tipo_cadastro text,
    tipo_nf text,
    tot_vbc numeric,
    tot_vbcst numeric,
    tot_vcofins numeric,
    tot_vdesc numeric,
    tot_vfcp numeric DEFAULT 0,
    tot_vfcp_ufdest numeric DEFAULT 0,
    tot_vfcpst numeric DEFAULT 0,
    tot_vfcpstret numeric DEFAULT 0,
    tot_vfrete numeric,
    tot_vicms numeric,
    tot_vicms_deson numeric,
    tot_vicms_ufdest numeric DEFAULT 0,
    tot_vicms_ufremet numeric DEFAULT 0,
    tot_vii numeric,
    tot_vipi numeric,
    tot_vipidevol numeric DEFAULT 0,
    tot_vnf numeric,
    tot_voutros numeric,
    tot_vpis numeric DEFAULT 0,
    tot_vprod numeric,
    tot_vseg numeric,
    tot_vst numeric,
    tot_vtot_trib numeric,
    tpamb integer,
    tpemis smallint DEFAULT 1,
    tpimp smallint,
    transp_cnpj text,
    transp_ender text,
    transp_especie text,
    transp_id smallint,
    transp_ie text,
    transp_modfrete integer,
    transp_pesob numeric,
    transp_pesol numeric,
    transp_placa text,
    transp_placa_uf text,
    transp_qvol integer,
    transp_rntc text,
    transp_uf text,
    transp_xmun text,
    transp_xname text,
    vtroco numeric DEFAULT 0,
    xjust text,
    UNIQUE (num_nfe),
    tipo_pis smallint DEFAULT 0,
    ver_proc text DEFAULT '1.0'
);

CREATE TABLE nfe_carta_correcao (
    id serial PRIMARY KEY,
    chave text,
    dhreg_evento text,
    id_nfe integer,
    nprot text,
    xcorrecao text,
    xml bytea
);

CREATE TABLE nfe_cont_nsu (
    data timestamp,
    ultimo_nsu integer
);

CREATE TABLE nfe_duplicata (
    id serial PRIMARY KEY,
    ano_baixa text,
    ano_lanc integer,
    boleto_aceito text,
    cancelado boolean DEFAULT false,
    chave_pix text,
    cod_banco text,
    comissao boolean,
    data_baixa date,
    data_lancamento date,
    desconto numeric DEFAULT 0,
    dvenc date,
    gerou_boleto boolean DEFAULT false,
    id_abertura_cx integer,
    id_avulso smallint,
    id_banco_contas integer,
    id_bandeira_cartao integer,
    id_caixa integer,
    id_carteira smallint,
    id_clifor integer,
    id_conta_contabil integer,
    id_dup_comissao integer,
    id_nf integer,
    id_nfentrada smallint,
    id_nfs smallint,
    id_prazo smallint,
    indpag smallint,
    juros numeric DEFAULT 0,
    mes_baixa text,
    mes_lanc text,
    metodpag integer,
    metodpag_nfe text,
    ndup text,
    nfe_pode_gerar_boleto boolean DEFAULT false,
    num_nfe integer,
    num_serie_nf integer,
    obs text,
    pago boolean DEFAULT false,
    pdv_vlr_recebido numeric DEFAULT 0,
    protestado boolean DEFAULT false,
    taxa_cartao text,
    tipo_titulo text,
    vdup numeric,
    vpago numeric DEFAULT 0,
    xpag text
);

CREATE TABLE nfe_end_entrega (
    id serial PRIMARY KEY,
    bairro text,
    c_municipio integer,
    cnpj_cpf text,
    complemento text,
    id_nfe integer,
    logradouro text,
    numero text,
    tipo text DEFAULT 'E',
    uf text,
    x_municipio text
);

CREATE TABLE nfe_ibpt (
    id_nfe integer,
    trib_estadual numeric,
    trib_municipal numeric,
    trib_nacional numeric
);

CREATE TABLE nfe_imp_cab_xml (
    id serial PRIMARY KEY,
    cancelado boolean DEFAULT false,
    chave text,
    conta_contabil integer,
    data_emissao date,
    data_importacao timestamp DEFAULT now(),
    id_cli_tercerizado integer,
    id_clifor integer,
    num_nfe integer,
    serie smallint,
    tot_vbc numeric,
    tot_vbcst numeric,
    tot_vcofins numeric,
    tot_vdesc numeric,
    tot_vfcp numeric,
    tot_vfcpst numeric,
    tot_vfcpstret numeric,
    tot_vfrete numeric,
    tot_vicms numeric,
    tot_vicms_deson numeric,
    tot_vii numeric,
    tot_vipi numeric,
    tot_vipidevol numeric,
    tot_vnf numeric,
    tot_voutros numeric,
    tot_vpis numeric,
    tot_vprod numeric,
    tot_vseg numeric,
    tot_vst numeric,
    tot_vtot_trib numeric,
    UNIQUE (chave)
);

CREATE TABLE nfe_imp_produto (
    id serial PRIMARY KEY,
    atualiza_custo integer DEFAULT 0,
    cenq text,
    cest text,
    cfop_nfe integer,
    cnpj_fab text,
    cod_barra text,
    cod_forn text,
    cofins_cst text,
    cofins_pcofins numeric,
    cofins_vbc numeric,
    cofins_vcofins numeric,
    descricao text,
    fator_conv numeric,
    icms_cst text,
    icms_pfcpstret numeric DEFAULT 0,
    icms_pst numeric,
    icms_vbcfcpstret numeric DEFAULT 0,
    icms_vbcstret numeric DEFAULT 0,
    icms_vfcpst numeric DEFAULT 0,
    icms_vicmsstret numeric DEFAULT 0,
    id_clifor integer,
    id_nf integer,
    id_prod integer,
    ind_escala text,
    indtot integer,
    ipi_bc numeric,
    ipi_cst text,
    ipi_pipi text,
    ipi_vipi numeric,
    modbc integer,
    modbcst integer,
    ncm text,
    nfci text,
    num_item integer,
    orig integer,
    pcredsn numeric,
    pfcp_uf_dest numeric,
    picms numeric,
    picms_uf_dest numeric,
    picmsst numeric,
    pis_cst text,
    pis_ppis numeric,
    pis_vbc numeric,
    pis_vpis numeric,
    pmvast numeric,
    predbc numeric,
    predbcst numeric,
    qtd_aux_falcon numeric,
    qtd_compra numeric,
    qtd_uso numeric,
    tipo_conv text,
    unid_compra text,
    unid_uso text,
    val_unit numeric,
    valor_total numeric,
    vbc numeric,
    vbc_fcpuf_dest numeric,
    vbc_uf_dest numeric,
    vbcst numeric,
    vcredicmssn numeric,
    vdesc numeric,
    vfrete numeric DEFAULT 0,
    vicms numeric,
    vicmsst numeric DEFAULT 0,
    voutro numeric,
    voutros numeric,
    vseg numeric,
    unid text,
    icms_predbcefet numeric DEFAULT 0,
    icms_vbcefet numeric DEFAULT 0,
    icms_picmsefet numeric DEFAULT 0,
    icms_vicmsefet numeric DEFAULT 0,
    picms_inter numeric DEFAULT 0,
    picms_inter_part numeric DEFAULT 0,
    vfcp_uf_dest numeric DEFAULT 0,
    vicms_uf_dest numeric DEFAULT 0,
    vicms_uf_remet numeric DEFAULT 0
);

CREATE TABLE nfe_imposto_padrao (
    aliq_cofins numeric,
    aliq_icms numeric,
    aliq_icms_redu numeric,
    aliq_ipi numeric,
    aliq_pis numeric,
    cfop_entrada integer,
    cfop_saida integer,
    cst_cofins text,
    cst_icms text,
    cst_ipi text,
    cst_pis text,
    enq_ipi text,
    extipi text,
    icms_pfcpst numeric,
    id integer,
    modbc integer,
    modbcst integer,
    pcredsn numeric,
    picmsst numeric,
    pmvast numeric,
    predbc numeric,
    predbcst numeric,
    prod_origem integer,
    utilizar boolean
);

CREATE TABLE nfe_num (
    canc_nseqevento integer,
    carta_nseqevento integer,
    id_avulso_desp integer,
    id_lote integer,
    nfce_num_seq integer,
    nfce_num_seq_homo integer,
    nfe_num_seq integer,
    nfe_num_seq_homo integer,
    nfse_num_seq integer,
    nfse_num_seq_homo integer,
    nfse_serie text,
    nfse_serie_homo text,
    serie integer,
    serie_homo integer,
    serie_nfce integer,
    serie_nfce_homo integer,
    tpamb text
);

CREATE TABLE nfe_produto_extra (
    id serial PRIMARY KEY,
    id_nfe integer,
    id_pai integer,
    id_prod integer,
    qtd numeric
);

CREATE TABLE nfe_produtos (
    id serial PRIMARY KEY,
    ax_padrao smallint,
    calc_auto boolean DEFAULT false,
    cenq text,
    cest text,
    cfop_nfe integer,
    cnpj_fab text,
    cod_barra text,
    codigo_prod text,
    cofins_cst text,
    cofins_pcofins numeric,
    cofins_vbc numeric,
    cofins_vcofins numeric,
    data_saida timestamp,
    descricao text,
    ean_trib text,
    enviado_cozinha boolean,
    icms_cst text,
    icms_pst numeric,
    icms_vbcstret numeric,
    icms_vicmsdeson numeric,
    icms_vicmsstret numeric,
    id_nf integer,
    id_nfe integer,
    id_pedido integer,
    id_prod integer,
    id_prod_nfe_entrada integer,
    ind_escala text,
    indtot integer,
    inf_adprod text,
    ipi_bc numeric,
    ipi_cst text,
    ipi_ex integer DEFAULT 0,
    ipi_pdevol numeric DEFAULT 0,
    ipi_pipi text,
    ipi_vipi numeric,
    ipi_vipidevol numeric DEFAULT 0,
    modbc integer,
    modbcst integer,
    mot_des_icms smallint,
    ncm text,
    nfci text,
    nitem_ped integer,
    num_item_nfe integer DEFAULT 0,
    orig integer,
    pcredsn numeric,
    peso_liq numeric,
    pfcp_uf_dest numeric DEFAULT 0,
    picms numeric,
    picms_inter numeric DEFAULT 0,
    picms_inter_part numeric DEFAULT 0,
    picms_uf_dest numeric DEFAULT 0,
    picmsst numeric,
    pis_cst text,
    pis_ppis numeric,
    pis_vbc numeric,
    pis_vpis numeric,
    pmvast numeric,
    prc_desconto numeric DEFAULT 0,
    predbc numeric,
    predbcst numeric,
    qtd numeric,
    qtd_trib numeric,
    unid text,
    unid_trib text,
    val_unit numeric,
    valor_total numeric,
    valor_total_trib numeric,
    vbc numeric,
    vbc_fcpuf_dest numeric DEFAULT 0,
    vbc_uf_dest numeric DEFAULT 0,
    vbcst numeric,
    vcredicmssn numeric,
    vdesc numeric,
    vfcp_uf_dest numeric DEFAULT 0,
    vfrete numeric,
    vicms numeric,
    vicms_uf_dest numeric DEFAULT 0,
    vicms_uf_remet numeric DEFAULT 0,
    vicmsst numeric,
    vii numeric,
    voutro numeric,
    voutros numeric,
    vseg numeric,
    xped text,
    icms_pfcpstret numeric DEFAULT 0,
    icms_vfcpst numeric DEFAULT 0,
    icms_vbcfcpstret numeric DEFAULT 0,
    icms_predbcefet numeric DEFAULT 0,
    icms_vbcefet numeric DEFAULT 0,
    icms_picmsefet numeric DEFAULT 0,
    icms_vicmsefet numeric DEFAULT 0
);

CREATE TABLE nfe_referenciada (
    id serial PRIMARY KEY,
    chave_nfe text,
    id_clifor integer,
    id_nfe integer,
    id_nfe_ref integer,
    tipo_nfe text
);

CREATE TABLE nfe_volume (
    id serial PRIMARY KEY,
    especie text,
    id_nfe integer,
    marca text,
    num_vol text,
    peso_bruto numeric,
    peso_liq numeric,
    qvol integer,
    sigla text
);

CREATE TABLE nfe_xml_baixar (
    id serial PRIMARY KEY,
    chave text,
    cnpj text,
    csit_nfe integer,
    digval text,
    nprotoc text,
    razao_social text,
    xml bytea
);

CREATE TABLE nfe_xml_cancelamento (
    id serial PRIMARY KEY,
    data_emisao timestamp,
    id_nf integer,
    xml bytea
);

CREATE TABLE nfe_xml_entrada (
    id serial PRIMARY KEY,
    data_emisao timestamp,
    id_nf integer,
    xml bytea
);

CREATE TABLE nfe_xml_saida (
    id serial PRIMARY KEY,
    data_emisao timestamp,
    id_nf integer,
    xml bytea
);

CREATE TABLE nfestatus (
    id integer
);

CREATE TABLE nfs_atividades (
    alicota numeric,
    cod_atv_municipio integer,
    cod_ibge integer,
    descricao text,
    id integer,
    lei smallint,
    preferencial boolean,
    situacao boolean
);

CREATE TABLE nfs_cabecalho (
    id serial PRIMARY KEY,
    ambienteemi smallint,
    cancelada text,
    canhoto smallint,
    clote integer DEFAULT 0,
    cnfs_e text,
    data_emissao timestamp,
    data_saida timestamp,
    datacanc timestamp,
    dataemissaorpspapel timestamp,
    demi timestamp,
    dest_bairro text,
    dest_cep text,
    dest_cmun integer,
    dest_cnpj text,
    dest_cnpj_cpf text,
    dest_complemento text,
    dest_cpais text,
    dest_fone text,
    dest_fone2 text,
    dest_ibge text,
    dest_id integer,
    dest_ie text,
    dest_im text,
    dest_ime text,
    dest_logradouro text,
    dest_nro text,
    dest_numero text,
    dest_razao_social text,
    dest_uf text,
    dest_xbairro text,
    dest_xcpl text,
    dest_xemail text,
    dest_xlgr text,
    dest_xmun text,
    dest_xnome text,
    dest_xpais text,
    emi_cep text,
    emi_cmun integer,
    emi_cnpj text,
    emi_cpais text,
    emi_fone text,
    emi_fone2 text,
    emi_ie text,
    emi_im text,
    emi_nro text,
    emi_regimetrib smallint,
    emi_uf text,
    emi_xbairro text,
    emi_xcpl text,
    emi_xemail text,
    emi_xfant text,
    emi_xlgr text,
    emi_xmun text,
    emi_xnome text,
    emi_xpais text,
    emi_xsite text,
    empreitadaglobal smallint,
    formaemi smallint,
    hemi time,
    id_destinatario integer,
    infadic text,
    infadicat integer,
    infadices text,
    infadiclt integer,
    manter_no_topo text,
    mod smallint,
    modelo text,
    motcanc smallint,
    nnfs_e integer,
    notasub smallint,
    obs_duplicata text,
    refnf text,
    rps smallint,
    serie text,
    serierps text,
    status text,
    tipo_cadastro text,
    tot_vnf numeric,
    totalaproxtrib numeric,
    tpemis text,
    tpimp smallint,
    tpnf smallint,
    trans_cmun integer,
    trans_cnpj text,
    trans_cpais text,
    trans_uf text,
    trans_vtipofrete smallint,
    trans_xend text,
    trans_xinsc_est text,
    trans_xmun text,
    trans_xnome text,
    trans_xpais text,
    trans_xplaca text,
    transp_id integer,
    vbciss numeric,
    vbcstiss numeric,
    vdesc numeric,
    viss numeric,
    vredbccivil numeric,
    vret_cofins numeric,
    vret_csll numeric,
    vret_inss numeric,
    vret_ir numeric,
    vret_pispasep numeric,
    vserv numeric,
    vstiss numeric,
    vtliq numeric,
    vtliqfaturas numeric,
    vtnf numeric
);

CREATE TABLE nfs_dados_obra (
    id serial PRIMARY KEY,
    ccidade_obra integer,
    cpais_obra integer DEFAULT 0,
    id_nfs integer,
    vnumero_obra text,
    xbairro_obra text,
    xcep_obra text,
    xcidade_obra text,
    xcompl_obra text,
    xlog_obra text,
    xpais_obra text,
    xuf_obra text
);

CREATE TABLE nfs_servicos (
    id serial PRIMARY KEY,
    clcserv text,
    cserv integer,
    id_nfs integer,
    id_prod integer,
    id_servico integer,
    localtributacao integer,
    localverifresserv integer,
    nitem integer,
    piss numeric,
    pissst numeric,
    presp_issqn text,
    pret_ir numeric,
    pretcofins numeric,
    pretcsll numeric,
    pretinss numeric,
    pretpispasep numeric,
    qtrib numeric,
    totalaproxtribserv numeric,
    utrib text,
    vbccofins numeric,
    vbccsll numeric,
    vbcinss numeric,
    vbciss numeric,
    vbcpispasep numeric,
    vbcret_ir numeric,
    vbcst numeric,
    vdesc numeric,
    viss numeric,
    vissst numeric,
    vred numeric,
    vredbcst numeric,
    vret_ir numeric,
    vretcofins numeric,
    vretcsll numeric,
    vretinss numeric,
    vretpispasep numeric,
    vserv numeric,
    vunit numeric,
    xserv text
);

CREATE TABLE nfs_xml_saida (
    id serial PRIMARY KEY,
    data_emisao timestamp,
    id_nfs integer,
    xml bytea
);

CREATE TABLE nfse_xml_cancelamento (
    id serial PRIMARY KEY,
    data_emisao timestamp,
    id_nfs integer,
    xml bytea
);

CREATE TABLE outsourcing_clifor (
    id serial PRIMARY KEY,
    color_qtd_franq integer,
    color_vlr_ex_imp numeric,
    color_vlr_franquia numeric,
    id_clifor integer,
    mono_qtd_franq integer,
    mono_vlr_ex_imp numeric,
    mono_vlr_franquia numeric
);

CREATE TABLE outsourcing_grupo (
    id serial PRIMARY KEY,
    ativo boolean DEFAULT true,
    descricao text,
    qtd_franq numeric,
    vlr_ex_imp numeric,
    vlr_franquia numeric
);

CREATE TABLE outsourcing_impressoras (
    id serial PRIMARY KEY,
    ano integer,
    colorida boolean DEFAULT false,
    contage_ini integer,
    contagem_final integer,
    data_baixa timestamp,
    id_grupo integer,
    id_outsourcing_cli integer,
    id_prod integer,
    local text,
    mes integer,
    num_serie text,
    setor text
);

CREATE TABLE pcp_linha_producao (
    id serial PRIMARY KEY,
    ativo boolean,
    nome_linha text
);

CREATE TABLE pcp_processos (
    id serial PRIMARY KEY,
    ativo boolean,
    desc_processo text,
    id_linha smallint,
    nome_processo text
);

CREATE TABLE pcp_roteiro_producao (
    id serial PRIMARY KEY,
    descricao_operacao text,
    id_estrutura integer,
    id_processo smallint,
    id_prod smallint,
    id_seq integer,
    tempo_de_processo numeric
);

CREATE TABLE pdv_abertura_fechamento (
    id serial PRIMARY KEY,
    ano smallint DEFAULT date_part('year', now()),
    data_lancamento timestamp DEFAULT now(),
    dia smallint DEFAULT date_part('day', now()),
    dif_valor numeric DEFAULT 0,
    id_caixa integer,
    id_controle integer,
    id_user integer,
    mes smallint DEFAULT date_part('month', now()),
    obs text,
    tipo text,
    total_em_vendas numeric,
    vlr_abertura_caixa numeric DEFAULT 0,
    vlr_informado numeric DEFAULT 0,
    vlr_venda numeric DEFAULT 0
);

CREATE TABLE pdv_config_impressao58mm (
    id serial PRIMARY KEY,
    altura_linha integer DEFAULT 24,
    cab_tab_prod text DEFAULT 'Cód.     Descrição     Qtd.      VlrUnit.   VlrTot',
    espacamento_troco integer DEFAULT 61,
    font_cab_tab_prod numeric DEFAULT 14,
    font_chave_nfe numeric DEFAULT 10,
    font_forma_pag numeric DEFAULT 13,
    font_resumo_valores numeric DEFAULT 13,
    fonte_tributos numeric DEFAULT 13,
    id_impressora integer,
    tipo_fonte smallint DEFAULT 1
);

CREATE TABLE pdv_config_impressao80mm (
    id serial PRIMARY KEY,
    id_impressora integer,
    margin_bottom numeric DEFAULT 1,
    margin_left numeric DEFAULT 0,
    margin_right numeric DEFAULT 0.03,
    margin_top numeric DEFAULT 1
);

CREATE TABLE pdv_impressora (
    id serial PRIMARY KEY,
    id_caixa integer,
    local_impressora text,
    nome_impressora text,
    tipo_papel text
);

CREATE TABLE pdv_nome_caixas (
    id serial PRIMARY KEY,
    descricao text,
    num_caixa integer,
    uid_caixa text,
    UNIQUE (uid_caixa)
);

CREATE TABLE pdv_rec_crediario (
    id_abertura_cx text,
    id_dup integer,
    id_user integer,
    metodopag text,
    valor numeric
);

CREATE TABLE pdv_tef (
    id integer,
    max_parcelas integer,
    pode_parcelar boolean,
    quem_paga_taxa text,
    status boolean
);

CREATE TABLE pdv_tef_logs (
    id serial PRIMARY KEY,
    cancelado boolean DEFAULT false,
    data timestamp DEFAULT now(),
    descricao text,
    hora text,
    id_duplicata integer,
    id_nfe integer,
    tipo_operacao text,
    valor text
);

CREATE TABLE pedido_aux_serv (
    id serial PRIMARY KEY,
    id_prod integer,
    id_prod_serv integer,
    qtd numeric,
    vlr_total numeric,
    vlr_unitario numeric
);

CREATE TABLE pedido_cliente (
    id_pedido serial PRIMARY KEY,
    cancelado boolean DEFAULT false,
    data_pedido date DEFAULT now(),
    data_prev_entrega date,
    fase_pcp integer,
    fase_pedido integer DEFAULT 0,
    finalizacao_op date,
    fracionamento smallint DEFAULT 0,
    id_clifor integer,
    id_email integer,
    id_prazo_pag integer,
    id_representante integer,
    id_transp integer,
    id_user integer,
    libera_producao boolean DEFAULT false,
    num_oc_cliente text,
    orcamento_conf boolean DEFAULT false,
    ped_obs text,
    tipo text,
    tipo_frete integer,
    vlr_tot_ped numeric DEFAULT 0
);

CREATE TABLE pedido_fornecedor (
    id_ordem serial PRIMARY KEY,
    cancelada boolean DEFAULT false,
    data_entrega date,
    data_pedido date DEFAULT now(),
    data_prev_entrega date,
    fase integer,
    fracionamento smallint DEFAULT 0,
    id_clifor integer,
    id_email integer,
    id_prazo_pag integer,
    id_transp integer,
    id_user integer,
    ped_obs text,
    tipo_frete integer,
    vlr_tot_ped numeric DEFAULT 0
);

CREATE TABLE pedido_prod_cliente (
    id serial PRIMARY KEY,
    aliq_ipi text,
    aux_verificado boolean DEFAULT false,
    ax_padrao integer DEFAULT 0,
    cancelado_ordem boolean DEFAULT false,
    cancelado_pedido boolean DEFAULT false,
    cod_cliente text,
    data_entrega timestamp,
    fase integer DEFAULT 1,
    fase_pcp_prod integer DEFAULT 1,
    id_nfe_entrada integer,
    id_pedido integer,
    id_prod integer,
    id_prod_pai integer DEFAULT 0,
    num_item_cli integer DEFAULT 0,
    num_nfe_entrada integer,
    obs_produto text,
    prc_desc_promo numeric DEFAULT 0,
    producao_auxiliar boolean,
    qtd numeric,
    qtd_entregue numeric DEFAULT 0,
    qtd_produzida numeric DEFAULT 0,
    tipo_desconto text,
    usar_estoque numeric DEFAULT 0,
    vlr_desc numeric DEFAULT 0,
    vlr_total numeric DEFAULT 0,
    vlr_unit numeric DEFAULT 0
);

CREATE SEQUENCE pedido_produto_id_seq;

CREATE TABLE pedido_prod_fornec (
    id integer NOT NULL DEFAULT nextval('pedido_produto_id_seq') PRIMARY KEY,
    cancelado boolean DEFAULT false,
    cod_fornecedor text,
    data_entrega timestamp,
    fase integer DEFAULT 1,
    id_ordem integer,
    id_prod integer,
    id_user integer,
    obs text,
    qtd numeric,
    qtd_entregue numeric DEFAULT 0,
    vlr_desc numeric,
    vlr_total numeric,
    vlr_unit numeric
);

ALTER SEQUENCE pedido_produto_id_seq OWNED BY pedido_prod_fornec.id;

CREATE TABLE pedido_prod_servico (
    id serial PRIMARY KEY,
    data_fabricacao timestamp,
    data_finalizado timestamp,
    data_prev_entrega timestamp,
    desc_serv_realizado text,
    desc_servico_cli text,
    descricao_prod text,
    em_garantia boolean,
    fase integer DEFAULT 1,
    id_ped_serv integer,
    id_pedido integer,
    marca text,
    modelo text,
    num_serie text,
    vlr_servico numeric DEFAULT 0
);

CREATE TABLE pedido_serv_cliente (
    id_pedido serial PRIMARY KEY,
    cancelado boolean DEFAULT false,
    cpf_cnpj text,
    data_pedido date DEFAULT now(),
    email text,
    fase_pedido integer,
    finalizacao_serv timestamp,
    fone_1 text,
    fone_2 text,
    id_clifor integer,
    id_nfe_entrada integer,
    id_prazo_pag integer,
    id_transp integer,
    id_user integer,
    novo_servico boolean,
    num_nf_cliente integer,
    ped_obs_geral text,
    razao_social text,
    tipo text,
    tipo_frete integer,
    vlr_tot_ped numeric DEFAULT 0
);

CREATE TABLE pedido_tab_nfe (
    id_nfe integer,
    id_pedido integer
);

CREATE TABLE pet_cadastro (
    id_pet serial PRIMARY KEY,
    banho_dias integer,
    data_nascto timestamp,
    duracao_racao integer,
    foto_pet text,
    id_clifor integer,
    id_especie integer,
    id_prod_opcao1 integer,
    id_prod_opcao2 integer,
    id_prod_opcao3 integer,
    id_raca integer,
    nome_pet text,
    tosa_dias integer
);

CREATE TABLE pet_configuracoes (
    dias_notificar integer,
    id_config integer,
    id_grupo_banho integer,
    id_grupo_racao integer,
    id_grupo_tosa integer,
    id_grupo_vacina integer
);

CREATE TABLE pet_crono_banho_tosa (
    id_banho_tosa serial PRIMARY KEY,
    data_servico timestamp,
    desc_servico text,
    id_grupo integer,
    id_pet integer,
    id_prod integer,
    lancado_venda boolean DEFAULT false,
    servi_realizado boolean
);

CREATE TABLE pet_crono_vacina (
    id_crono_vacina serial PRIMARY KEY,
    aplicada boolean,
    data_aplicacao timestamp,
    desc_vacina text,
    id_pet integer,
    id_prod integer,
    lancado_venda boolean DEFAULT false
);

CREATE TABLE pet_especie (
    id_especie serial PRIMARY KEY,
    especie text,
    id_grupo integer,
    preferencial boolean DEFAULT false
);

CREATE TABLE pet_grupo (
    id_grupo serial PRIMARY KEY,
    descricao text
);

CREATE TABLE pet_observacoes (
    id serial PRIMARY KEY,
    consulta text,
    data timestamp,
    exame_clinico text,
    id_pet integer,
    id_user integer,
    queixa_cli text,
    tratamento text
);

CREATE TABLE pet_raca (
    id_raca serial PRIMARY KEY,
    id_especie integer,
    preferencial boolean DEFAULT false,
    raca text
);

CREATE TABLE pet_reg_notific (
    dt_not_banho timestamp,
    dt_not_racao timestamp,
    dt_not_tosa timestamp,
    dt_not_vacina timestamp,
    flg_not_vacina text DEFAULT '',
    id_clifor integer,
    id_notific serial,
    id_pet integer
);

CREATE TABLE preco_venda_cliente (
    id_preco serial PRIMARY KEY,
    id_prod integer
);

CREATE TABLE produto_cad (
    id_prod serial CONSTRAINT cad_produto_pkey PRIMARY KEY,
    alerta_vct integer,
    aliq_cofins numeric DEFAULT 0,
    aliq_icms numeric,
    aliq_icms_redu numeric,
    aliq_pis numeric DEFAULT 0,
    altura numeric DEFAULT 0,
    aux_cor text,
    aux_tamanho text,
    ax_padrao integer DEFAULT 0,
    cfop_entrada integer,
    cfop_saida integer,
    cnpj_fab text,
    cod_barra_princ text,
    cod_cest text,
    cod_ncm text,
    cod_pai boolean DEFAULT false,
    codigo text,
    comprimento numeric DEFAULT 0,
    contem_estrutura boolean DEFAULT false,
    controlar_estoque boolean,
    cst_cofins text,
    cst_icms text,
    cst_ipi text,
    cst_pis text,
    custo_com_imp numeric DEFAULT 0,
    custo_sem_imp numeric DEFAULT 0,
    data_fim_promo timestamp DEFAULT now(),
    data_ini_promo timestamp DEFAULT now(),
    desc_por_atacado boolean DEFAULT false,
    desc_reduzida text,
    descricao text,
    em_promocao boolean DEFAULT false,
    enq_ipi text,
    estoq_min numeric DEFAULT 0,
    extipi text,
    forn_padrao integer,
    gerar_etiqueta boolean,
    icms_pfcpst numeric,
    id_conv integer DEFAULT 0,
    id_grupo integer,
    id_marca integer,
    id_tipo_servico integer,
    ind_escala text,
    inf_adprod text,
    largura numeric DEFAULT 0,
    localizador text,
    margem_venda numeric DEFAULT 0,
    modbc smallint,
    modbcst smallint,
    nfci text,
    num_ra integer DEFAULT 0,
    pcredsn numeric,
    permite_venda_pdv boolean DEFAULT false,
    peso numeric DEFAULT 0,
    peso_unidade text,
    picmsst numeric,
    pmvast numeric,
    prc_desc_avista numeric DEFAULT 0,
    prc_desc_promo numeric DEFAULT 0,
    predbc numeric,
    predbcst numeric,
    preferencial boolean DEFAULT false,
    prod_origem smallint,
    qtd_compras numeric DEFAULT 0,
    qtd_estq_mp numeric DEFAULT 0,
    qtd_estq_pa numeric DEFAULT 0,
    qtd_estq_pe numeric DEFAULT 0,
    qtd_estq_re numeric DEFAULT 0,
    situacao text,
    soma_estoque boolean,
    status_ra text DEFAULT '',
    tipo_produto integer,
    unid_compra text,
    unid_dimensao text,
    unid_uso text,
    val_conv numeric DEFAULT 0,
    valor_cofins numeric DEFAULT 0,
    valor_icms numeric DEFAULT 0,
    valor_iof numeric DEFAULT 0,
    valor_iss numeric DEFAULT 0,
    valor_issqn numeric DEFAULT 0,
    valor_venda numeric DEFAULT 0,
    vlr_desc_promo numeric DEFAULT 0,
    UNIQUE (codigo)
);

CREATE TABLE produto_class (
    descricao text,
    id integer,
    prefixo text,
    tipo text
);

CREATE TABLE produto_cliente (
    id serial PRIMARY KEY,
    alterado_por integer,
    cod_cliente text,
    data_alt_preco timestamp DEFAULT now(),
    id_clifor integer,
    id_prod integer,
    qtd_min_venda numeric,
    unid text,
    utima_compra timestamp,
    utima_qtd_comp numeric DEFAULT 0,
    vlr_prod numeric DEFAULT 0,
    vlr_venda_cliente numeric
);

CREATE TABLE produto_cod_barra_ean (
    id serial PRIMARY KEY,
    barra text,
    id_prod integer,
    padrao boolean,
    UNIQUE (barra)
);

CREATE TABLE produto_demanda (
    id_demanda serial PRIMARY KEY,
    cancelado boolean DEFAULT false,
    cancelado_ordem boolean DEFAULT false,
    cancelado_pedido boolean DEFAULT false,
    data_modificacao timestamp DEFAULT now(),
    fase integer,
    id_pedido integer,
    id_prod integer,
    qtd numeric,
    tem_qtd_reservada boolean DEFAULT false,
    tercerizado boolean DEFAULT false
);

CREATE TABLE produto_desc_qtd (
    id serial PRIMARY KEY,
    data_fim timestamp,
    data_ini timestamp,
    id_prod integer,
    prc_desconto numeric,
    qtd numeric
);

CREATE TABLE produto_estrutura (
    id serial PRIMARY KEY,
    check_list boolean DEFAULT false,
    data_criacao timestamp DEFAULT now(),
    fim_validade date,
    flg_custo boolean DEFAULT false,
    id_pai integer,
    id_prod integer,
    ini_validade date DEFAULT CURRENT_DATE,
    item_fantasma boolean DEFAULT false,
    item_valido boolean DEFAULT true,
    packing_list boolean DEFAULT false,
    pasta boolean,
    qtd numeric,
    tercerizado boolean DEFAULT false
);

CREATE TABLE produto_fornecedor (
    id serial PRIMARY KEY,
    cod_fornecedor text,
    forne_padrao boolean DEFAULT false,
    id_clifor integer,
    id_prod integer,
    prazo_entrega smallint DEFAULT 0,
    qtd_min_compra numeric DEFAULT 0,
    tipo_prazo text,
    unid text,
    utima_compra timestamp,
    utima_qtd_comp numeric DEFAULT 0,
    vlr_padrao_compra numeric DEFAULT 0,
    vlr_prod numeric DEFAULT 0
);

CREATE TABLE produto_foto (
    formato text,
    foto bytea,
    id_produto integer
);

CREATE TABLE produto_fracion_barra (
    id serial PRIMARY KEY,
    barra text,
    id_prod integer,
    qtd numeric
);

CREATE SEQUENCE grupo_produto_id_grupo_seq;

CREATE TABLE produto_grupo (
    id_grupo integer NOT NULL DEFAULT nextval('grupo_produto_id_grupo_seq') PRIMARY KEY,
    autonum_qtd integer,
    ax_padrao integer DEFAULT 0,
    caminho_des_prod text,
    caminho_des_supri text,
    contem_estrutura boolean,
    descricao text,
    ext_arquivo text,
    ext_des_supri text,
    grupo_pai boolean DEFAULT false,
    mascara text,
    mercgru_categoria integer,
    mercgru_contabil integer,
    mercgru_reajustarpreco text,
    num_sequencial integer DEFAULT 0,
    permite_venda_pdv boolean DEFAULT false,
    somar_calc_estoque boolean DEFAULT false,
    unidade_padrao text,
    usarnroserie boolean
);

ALTER SEQUENCE grupo_produto_id_grupo_seq OWNED BY produto_grupo.id_grupo;

CREATE TABLE produto_grupo_foto (
    formato text,
    foto bytea,
    id_grupo integer
);

CREATE SEQUENCE cadmarcas_id_seq;

CREATE TABLE produto_marcas (
    id integer NOT NULL DEFAULT nextval('cadmarcas_id_seq') PRIMARY KEY,
    marca text
);

ALTER SEQUENCE cadmarcas_id_seq OWNED BY produto_marcas.id;

CREATE TABLE produto_obs_restaurante (
    id serial PRIMARY KEY,
    desc_prato text,
    id_prod integer,
    receita text
);

CREATE TABLE produto_origem (
    explicacao text,
    id_codigo smallint,
    descricao text
);

CREATE TABLE produto_rastro (
    id serial PRIMARY KEY,
    cod_anvisa text,
    data_fabricacao timestamp,
    data_vencimento date,
    finalizado boolean DEFAULT false,
    id_nfe integer,
    id_prod integer,
    notificar boolean DEFAULT false,
    num_lote text,
    num_nfe integer,
    qtd_lote numeric,
    qtd_usada numeric DEFAULT 0,
    vlr_pcm numeric DEFAULT 0
);

-- A one-month projection (InsertProjecao) names only that month and ListaProjecao reads every
-- month as a number, so the months not given are 0.
CREATE TABLE proj_receita_desp (
    id serial PRIMARY KEY,
    abril numeric DEFAULT 0,
    agosto numeric DEFAULT 0,
    ano smallint,
    dezembro numeric DEFAULT 0,
    fevereiro numeric DEFAULT 0,
    janeiro numeric DEFAULT 0,
    julho numeric DEFAULT 0,
    junho numeric DEFAULT 0,
    maio numeric DEFAULT 0,
    marco numeric DEFAULT 0,
    novembro numeric DEFAULT 0,
    outubro numeric DEFAULT 0,
    setembro numeric DEFAULT 0,
    tipo text
);

CREATE TABLE promocao_principal (
    codauxiliar text,
    datafim timestamp,
    datainicio timestamp,
    descricao text,
    id integer,
    tipo text
);

CREATE TABLE promocao_tabelaatacado (
    idpromocao integer,
    prcdescatacado text,
    prcvendaatacado text,
    qtdevenda text
);

CREATE TABLE regra_trib_icms (
    _00 text,
    _10 text,
    _20 text,
    _30 text,
    _40 text,
    _41 text,
    _50 text,
    _51 text,
    _60 text,
    _70 text,
    _90 text,
    campo text,
    descricao text,
    id smallint,
    regra text
);

CREATE TABLE representantes (
    codigo_empresa text,
    codigo_filial text,
    id integer,
    nome_repres text
);

CREATE TABLE ssl_ncm (
    cod_barra text,
    ncm text
);

CREATE TABLE tab_enq_ipi (
    codigo text,
    descricao text,
    grupo_cst text
);

CREATE TABLE telegram_contole_id (
    mac_maquina text,
    unix_time integer,
    unix_time_cli integer
);

CREATE TABLE unidade (
    id serial,
    descricao text,
    flgexcluir boolean,
    sigla text PRIMARY KEY,
    tipo text,
    unid_valor numeric
);

CREATE TABLE unidade_complementar (
    id serial PRIMARY KEY,
    unidade text,
    unidade_pai text
);

CREATE TABLE unidade_conversoes (
    id serial PRIMARY KEY,
    acao text,
    de text,
    para text,
    valor numeric
);

CREATE TABLE unidade_sem_conv (
    unidade text
);

CREATE TABLE usuario_email (
    email text,
    id_user integer,
    senha text
);

CREATE TABLE usuario_permissoes (
    id_permissao serial PRIMARY KEY,
    id_tela integer,
    id_usuario integer,
    permissao boolean
);

CREATE TABLE usuarios (
    id serial PRIMARY KEY,
    email text,
    id_representante integer,
    id_setor integer,
    max_desc_dia numeric DEFAULT 0,
    max_desc_mes numeric DEFAULT 0,
    max_desc_venda numeric DEFAULT 0,
    nome text,
    senha text,
    senha_cripto text,
    status text DEFAULT 'A',
    wallpaper bytea,
    UNIQUE (nome)
);

CREATE TABLE usuarios_telegram (
    id serial PRIMARY KEY,
    chat_id bigint,
    id_user_falcon integer,
    nome_usuario text
);

CREATE TABLE xml_tributos_modelo (
    id integer
);

-- The code tells a product placed twice under the same parent by this index name
-- (estrutura_produto2 selects the existing sibling instead).
CREATE UNIQUE INDEX produto_estrutura_idx ON produto_estrutura (id_pai, id_prod);

-- The same for a product added twice to an order (OrdemProducao, OrcamentoPedido; the lines that
-- SubProdutoAProduzir adds for production are not the user's and are left out), a second state
-- registration for the same state (cad_insc_estadual) and a second conversion from one unit to
-- another (conv_unidade).
CREATE UNIQUE INDEX pedido_prod_cliente_idx ON pedido_prod_cliente (id_pedido, id_prod) WHERE producao_auxiliar IS NOT TRUE;
CREATE UNIQUE INDEX clifor_insc_estadual_idx ON clifor_insc_estadual (id_clifor, uf);
CREATE UNIQUE INDEX unidade_conversoes_idx ON unidade_conversoes (de, para);

-- Rows the program reads from its first start and that no screen of it creates.

-- aux_zallenix: the single row (id 1) that ListaVersao reads and the version, licence and backup
-- checks update. versao_banco is the schema version of this file; the program's
-- newVersaoDataBase must hold the same number (1), so AtualizaBancoDados finds the database
-- current. comprado stays empty: no purchase is recorded, the licence check decides. tipo_versao
-- is 'L', the plan MainWindow gives a licence that names none.
INSERT INTO aux_zallenix (id, versao_app, qtd_maq, versao_banco, data_ultima_modificacao, tipo_versao, verif_ssl_net, dias_backup, faz_backup, comprado)
VALUES (1, '', 0, 1, now(), 'L', 0, 15, true, '');

-- config_gerais: the settings row (id 1) that BuscaConfigSitema reads and the settings screen
-- updates without a WHERE. The columns read without a NULL check get a value; the rest stay
-- NULL and take the defaults the code gives them.
INSERT INTO config_gerais (id, casas_decimal, tpamb, tpamb_nfse, qtd_itens_custo, nfe_4_0, nfs_canhoto, margem_venda, verificar_cfop_entrada, aceita_quebra_produ, tipo_comercio, habilit_cashback, prc_cashback)
VALUES (1, 2, 2, 2, 0, true, 0, 'CI', false, false, 0, false, 0);

-- nfe_num: the counters row that the invoice screens read with max() and update without a
-- WHERE; the values are those classApagaBancoDeDados resets it to.
INSERT INTO nfe_num (nfe_num_seq, serie, id_avulso_desp, id_lote, canc_nseqevento, carta_nseqevento, tpamb, nfe_num_seq_homo, serie_homo, nfce_num_seq, serie_nfce, nfce_num_seq_homo, serie_nfce_homo, nfse_num_seq, nfse_serie, nfse_num_seq_homo, nfse_serie_homo)
VALUES (0, 0, 0, 0, '0', '0', '1', 0, 0, 0, 0, 0, 0, 0, 'A', 0, '0');

-- nfe_cont_nsu: the last NSU fetched from the NF-e distribution service, updated without a WHERE.
INSERT INTO nfe_cont_nsu (ultimo_nsu, data) VALUES (0, '2000-01-01');

-- nfe_imposto_padrao: the default-tax row that ImpostoPadrao and central_de_imposto update
-- without a WHERE; rates 0, not in use.
INSERT INTO nfe_imposto_padrao (id, aliq_icms, aliq_icms_redu, pcredsn, predbc, pmvast, picmsst, predbcst, icms_pfcpst, aliq_pis, aliq_cofins, utilizar)
VALUES (1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, false);

-- aux_credito_imposto: the tax-credit switches (id 1) read by SelectCentral_Imposto and updated
-- without a WHERE; all off.
INSERT INTO aux_credito_imposto (id, icms, icms_st, ipi, pis, cofins) VALUES (1, false, false, false, false, false);

-- pdv_tef: the TEF settings row read by SelectTef and updated without a WHERE; TEF off.
INSERT INTO pdv_tef (id, status, pode_parcelar, max_parcelas, quem_paga_taxa) VALUES (1, false, false, 1, 'E');

-- estoque_almoxarifado: the stock places the code names by number (1 raw material, 2 work in
-- progress, 3 finished product, 4 reserved, 5 discarded), listed and joined by the stock screens.
INSERT INTO estoque_almoxarifado (id_ax, descricao, sigla, permi_alterar) VALUES
(1, 'MATÉRIA PRIMA', 'MP', true),
(2, 'PRODUTO EM ELABORAÇÃO', 'PE', true),
(3, 'PRODUTO ACABADO', 'PA', true),
(4, 'PRODUTO RESERVADO/REQUISITADO', 'RE', false),
(5, 'DESCARTE', 'DS', false);

-- empresa_setores: a user cannot be saved without choosing a sector, the login query joins
-- usuarios to empresa_setores, and the phone and e-mail screens use sectors 4 and 14 and fall
-- back to 17. The code names these three ids; their names are not in the code.
INSERT INTO empresa_setores (id_setor, setor) VALUES
(4, 'COMPRAS'),
(14, 'VENDAS'),
(17, 'GERAL');

-- produto_class: the item classification a product group must have (the group list joins on
-- it); prefixo is written to the SPED 0200 register as TIPO_ITEM, so the rows are that table.
INSERT INTO produto_class (id, tipo, prefixo, descricao) VALUES
(1, '00', '00', 'Mercadoria para Revenda'),
(2, '01', '01', 'Matéria-prima'),
(3, '02', '02', 'Embalagem'),
(4, '03', '03', 'Produto em Processo'),
(5, '04', '04', 'Produto Acabado'),
(6, '05', '05', 'Subproduto'),
(7, '06', '06', 'Produto Intermediário'),
(8, '07', '07', 'Material de Uso e Consumo'),
(9, '08', '08', 'Ativo Imobilizado'),
(10, '09', '09', 'Serviços'),
(11, '10', '10', 'Outros insumos'),
(12, '99', '99', 'Outras');

-- produto_origem: the goods-origin codes of the NF-e (orig), listed by the product screen.
INSERT INTO produto_origem (id_codigo, descricao, explicacao) VALUES
(0, 'Nacional', 'Nacional, exceto as indicadas nos códigos 3, 4, 5 e 8'),
(1, 'Estrangeira - Importação direta', 'Estrangeira - Importação direta, exceto a indicada no código 6'),
(2, 'Estrangeira - Adquirida no mercado interno', 'Estrangeira - Adquirida no mercado interno, exceto a indicada no código 7'),
(3, 'Nacional - Conteúdo de importação superior a 40% e inferior ou igual a 70%', 'Nacional, mercadoria ou bem com conteúdo de importação superior a 40% e inferior ou igual a 70%'),
(4, 'Nacional - Processos produtivos básicos', 'Nacional, cuja produção tenha sido feita em conformidade com os processos produtivos básicos'),
(5, 'Nacional - Conteúdo de importação inferior ou igual a 40%', 'Nacional, mercadoria ou bem com conteúdo de importação inferior ou igual a 40%'),
(6, 'Estrangeira - Importação direta, sem similar nacional', 'Estrangeira - Importação direta, sem similar nacional, constante em lista da CAMEX'),
(7, 'Estrangeira - Adquirida no mercado interno, sem similar nacional', 'Estrangeira - Adquirida no mercado interno, sem similar nacional, constante em lista da CAMEX'),
(8, 'Nacional - Conteúdo de importação superior a 70%', 'Nacional, mercadoria ou bem com conteúdo de importação superior a 70%');

-- aux_estados: the states with their IBGE codes (cUF of the NF-e), listed by name and looked up
-- by sigla. site_sintegra is read without a NULL check.
INSERT INTO aux_estados (id, sigla, nome, cod_ibge, site_sintegra) VALUES
(11, 'RO', 'Rondônia', 11, ''),
(12, 'AC', 'Acre', 12, ''),
(13, 'AM', 'Amazonas', 13, ''),
(14, 'RR', 'Roraima', 14, ''),
(15, 'PA', 'Pará', 15, ''),
(16, 'AP', 'Amapá', 16, ''),
(17, 'TO', 'Tocantins', 17, ''),
(21, 'MA', 'Maranhão', 21, ''),
(22, 'PI', 'Piauí', 22, ''),
(23, 'CE', 'Ceará', 23, ''),
(24, 'RN', 'Rio Grande do Norte', 24, ''),
(25, 'PB', 'Paraíba', 25, ''),
(26, 'PE', 'Pernambuco', 26, ''),
(27, 'AL', 'Alagoas', 27, ''),
(28, 'SE', 'Sergipe', 28, ''),
(29, 'BA', 'Bahia', 29, ''),
(31, 'MG', 'Minas Gerais', 31, ''),
(32, 'ES', 'Espírito Santo', 32, ''),
(33, 'RJ', 'Rio de Janeiro', 33, ''),
(35, 'SP', 'São Paulo', 35, ''),
(41, 'PR', 'Paraná', 41, ''),
(42, 'SC', 'Santa Catarina', 42, ''),
(43, 'RS', 'Rio Grande do Sul', 43, ''),
(50, 'MS', 'Mato Grosso do Sul', 50, ''),
(51, 'MT', 'Mato Grosso', 51, ''),
(52, 'GO', 'Goiás', 52, ''),
(53, 'DF', 'Distrito Federal', 53, '');

-- cst_icms: ICMS situation codes. The screens list situacao 'A' rows, uso 'N'/'T' for the
-- normal regime and uso 'S' (codes above 90, the CSOSN) for the Simples Nacional.
INSERT INTO cst_icms (cst, descricao, uso, situacao, pdv, ex_sublimite) VALUES
('00', 'Tributada integralmente', 'N', 'A', false, false),
('10', 'Tributada e com cobrança do ICMS por substituição tributária', 'N', 'A', false, false),
('20', 'Com redução de base de cálculo', 'N', 'A', false, false),
('30', 'Isenta ou não tributada e com cobrança do ICMS por substituição tributária', 'N', 'A', false, false),
('40', 'Isenta', 'N', 'A', false, false),
('41', 'Não tributada', 'N', 'A', false, false),
('50', 'Suspensão', 'N', 'A', false, false),
('51', 'Diferimento', 'N', 'A', false, false),
('60', 'ICMS cobrado anteriormente por substituição tributária', 'N', 'A', false, false),
('70', 'Com redução de base de cálculo e cobrança do ICMS por substituição tributária', 'N', 'A', false, false),
('90', 'Outras', 'N', 'A', false, false),
('101', 'Tributada pelo Simples Nacional com permissão de crédito', 'S', 'A', false, false),
('102', 'Tributada pelo Simples Nacional sem permissão de crédito', 'S', 'A', false, false),
('103', 'Isenção do ICMS no Simples Nacional para faixa de receita bruta', 'S', 'A', false, false),
('201', 'Tributada pelo Simples Nacional com permissão de crédito e com cobrança do ICMS por substituição tributária', 'S', 'A', false, false),
('202', 'Tributada pelo Simples Nacional sem permissão de crédito e com cobrança do ICMS por substituição tributária', 'S', 'A', false, false),
('203', 'Isenção do ICMS no Simples Nacional para faixa de receita bruta e com cobrança do ICMS por substituição tributária', 'S', 'A', false, false),
('300', 'Imune', 'S', 'A', false, false),
('400', 'Não tributada pelo Simples Nacional', 'S', 'A', false, false),
('500', 'ICMS cobrado anteriormente por substituição tributária (substituído) ou por antecipação', 'S', 'A', false, false),
('900', 'Outros', 'S', 'A', false, false);

-- cst_ipi: IPI situation codes; 00-49 are entries, 50-99 exits.
INSERT INTO cst_ipi (codigo, descricao) VALUES
('00', 'Entrada com recuperação de crédito'),
('01', 'Entrada tributada com alíquota zero'),
('02', 'Entrada isenta'),
('03', 'Entrada não-tributada'),
('04', 'Entrada imune'),
('05', 'Entrada com suspensão'),
('49', 'Outras entradas'),
('50', 'Saída tributada'),
('51', 'Saída tributada com alíquota zero'),
('52', 'Saída isenta'),
('53', 'Saída não-tributada'),
('54', 'Saída imune'),
('55', 'Saída com suspensão'),
('99', 'Outras saídas');

-- cst_pis_cofins: PIS/COFINS situation codes.
INSERT INTO cst_pis_cofins (codigo, descricao) VALUES
('01', 'Operação tributável com alíquota básica'),
('02', 'Operação tributável com alíquota diferenciada'),
('03', 'Operação tributável com alíquota por unidade de medida de produto'),
('04', 'Operação tributável monofásica - revenda a alíquota zero'),
('05', 'Operação tributável por substituição tributária'),
('06', 'Operação tributável a alíquota zero'),
('07', 'Operação isenta da contribuição'),
('08', 'Operação sem incidência da contribuição'),
('09', 'Operação com suspensão da contribuição'),
('49', 'Outras operações de saída'),
('50', 'Operação com direito a crédito - vinculada exclusivamente a receita tributada no mercado interno'),
('51', 'Operação com direito a crédito - vinculada exclusivamente a receita não tributada no mercado interno'),
('52', 'Operação com direito a crédito - vinculada exclusivamente a receita de exportação'),
('53', 'Operação com direito a crédito - vinculada a receitas tributadas e não-tributadas no mercado interno'),
('54', 'Operação com direito a crédito - vinculada a receitas tributadas no mercado interno e de exportação'),
('55', 'Operação com direito a crédito - vinculada a receitas não-tributadas no mercado interno e de exportação'),
('56', 'Operação com direito a crédito - vinculada a receitas tributadas e não-tributadas no mercado interno e de exportação'),
('60', 'Crédito presumido - operação de aquisição vinculada exclusivamente a receita tributada no mercado interno'),
('61', 'Crédito presumido - operação de aquisição vinculada exclusivamente a receita não-tributada no mercado interno'),
('62', 'Crédito presumido - operação de aquisição vinculada exclusivamente a receita de exportação'),
('63', 'Crédito presumido - operação de aquisição vinculada a receitas tributadas e não-tributadas no mercado interno'),
('64', 'Crédito presumido - operação de aquisição vinculada a receitas tributadas no mercado interno e de exportação'),
('65', 'Crédito presumido - operação de aquisição vinculada a receitas não-tributadas no mercado interno e de exportação'),
('66', 'Crédito presumido - operação de aquisição vinculada a receitas tributadas e não-tributadas no mercado interno e de exportação'),
('67', 'Crédito presumido - outras operações'),
('70', 'Operação de aquisição sem direito a crédito'),
('71', 'Operação de aquisição com isenção'),
('72', 'Operação de aquisição com suspensão'),
('73', 'Operação de aquisição a alíquota zero'),
('74', 'Operação de aquisição sem incidência da contribuição'),
('75', 'Operação de aquisição por substituição tributária'),
('98', 'Outras operações de entrada'),
('99', 'Outras operações');

-- The PDV register (PDV.9): an opening row (tipo 'A') is written without id_controle; the rows of
-- that session (withdrawals, deposits, payments, the closing) carry the opening's id, and
-- ListaAbreFechaCaixa reads the rows whose id_controle is the latest opening's id. An opening is
-- its own control id.
CREATE FUNCTION pdv_abertura_controle() RETURNS trigger AS $$
BEGIN
    IF NEW.tipo = 'A' AND NEW.id_controle IS NULL THEN
        NEW.id_controle := NEW.id;
    END IF;
    RETURN NEW;
END;
$$ LANGUAGE plpgsql;

CREATE TRIGGER pdv_abertura_controle BEFORE INSERT ON pdv_abertura_fechamento
    FOR EACH ROW EXECUTE PROCEDURE pdv_abertura_controle();

-- Stock balances. The program records every stock change only as a row of estoque_movimentos
-- (InsertEstoque.InsertEstoqueMovimentos: tipo_mov 'E' entry / 'S' exit, qtd positive, id_ax the
-- stock place) and reads the balances from estoque (per product and place) and from produto_cad's
-- totals (qtd_estq_mp/pe/pa/re for places 1-4); classZerarEstoque zeroes a place by inserting
-- compensating movements. The database keeps the balances in step with each movement, and an
-- entry into place 5 (Tabela_Produto's discard) is also a row of estoque_sucata, the scrap that
-- SucataDescarte lists, returns and removes.
CREATE FUNCTION estoque_movimentos_saldo() RETURNS trigger AS $$
DECLARE
    delta numeric := CASE WHEN NEW.tipo_mov = 'S' THEN -COALESCE(NEW.qtd, 0) ELSE COALESCE(NEW.qtd, 0) END;
BEGIN
    UPDATE estoque SET qtd = COALESCE(qtd, 0) + delta WHERE id_prod = NEW.id_prod AND id_ax = NEW.id_ax;
    IF NOT FOUND THEN
        INSERT INTO estoque (id_prod, id_ax, qtd) VALUES (NEW.id_prod, NEW.id_ax, delta);
    END IF;
    UPDATE produto_cad SET
        qtd_estq_mp = COALESCE(qtd_estq_mp, 0) + CASE WHEN NEW.id_ax = 1 THEN delta ELSE 0 END,
        qtd_estq_pe = COALESCE(qtd_estq_pe, 0) + CASE WHEN NEW.id_ax = 2 THEN delta ELSE 0 END,
        qtd_estq_pa = COALESCE(qtd_estq_pa, 0) + CASE WHEN NEW.id_ax = 3 THEN delta ELSE 0 END,
        qtd_estq_re = COALESCE(qtd_estq_re, 0) + CASE WHEN NEW.id_ax = 4 THEN delta ELSE 0 END
    WHERE id_prod = NEW.id_prod;
    IF NEW.id_ax = 5 AND NEW.tipo_mov = 'E' THEN
        INSERT INTO estoque_sucata (data, id_prod, id_user, qtd) VALUES (NEW.data_ajuste, NEW.id_prod, NEW.id_user, NEW.qtd);
    END IF;
    RETURN NEW;
END;
$$ LANGUAGE plpgsql;

CREATE TRIGGER estoque_movimentos_saldo AFTER INSERT ON estoque_movimentos
    FOR EACH ROW EXECUTE PROCEDURE estoque_movimentos_saldo();
