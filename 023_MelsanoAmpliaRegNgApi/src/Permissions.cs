namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// The permissions that can be granted to users
    /// </summary>
    public enum Permissions
    {
        /// <summary>
        /// Allows read access to resources governed by this application
        /// </summary>
        Read = 1,

        /// <summary>
        /// Allows write access to resources governed by this application
        /// </summary>
        Write = 2,

        /// <summary>
        /// Allows managing registration agents
        /// </summary>
        ManageAgents = 3,

        /// <summary>
        /// Allows access to the hangfire interface
        /// </summary>
        HangfireAccess = 4,

        /// <summary>
        /// Allows use of CPF lookup API
        /// </summary>
        Lookup = 5,

        /// <summary>
        /// Allows viewing child roles
        /// </summary>
        ViewChildRoles = 6,

        /// <summary>
        /// Allows managing contact webhooks
        /// </summary>
        ContactWebhooks = 7,

        /// <summary>
        /// Allows editing other users
        /// </summary>
        EditUsers = 8,

        /// <summary>
        /// Allows viewing the history of agent events
        /// </summary>
        ViewAgentEvents = 9,

        /// <summary>
        /// Allows viewing the history of agent action events
        /// </summary>
        ViewAgentActions = 10,

        /// <summary>
        /// Allows viewing the history of subscription events
        /// </summary>
        ViewSubscriptionEvents = 11,

        /// <summary>
        /// Allows viewing the history of invites
        /// </summary>
        ViewInvites = 12,

        /// <summary>
        /// Allows viewing the list of users
        /// </summary>
        ViewUsers = 13,

        /// <summary>
        /// Allows viewing the list of applications
        /// </summary>
        ViewApplications = 14,

        /// <summary>
        /// Allows validation of certificate order
        /// </summary>
        ValidateOrder = 15,

        /// <summary>
        /// Allows confirmation of certificate order
        /// </summary>
        ConfirmOrder = 16,

        /// <summary>
        /// Allows registration agent to manage order
        /// </summary>
        ViewManagement = 17,

        /// <summary>
        /// Allows registration agent to view operation
        /// </summary>
        ViewOperation = 18,

        /// <summary>
        /// Allows viewing of reports
        /// </summary>
        ViewReports = 19,

        /// <summary>
        /// Allows enrolling device
        /// </summary>
        EnrollDevice = 20,

        /// <summary>
        /// Allows sign via device
        /// </summary>
        AuthenticateDevice = 21,

        /// <summary>
        /// Allows viewing order details
        /// </summary>
        ViewOrders = 22,

        /// <summary>
        /// Allows revoking of certificate order
        /// </summary>
        RevokeOrder = 23,

        /// <summary>
        /// Management crypto device api
        /// </summary>
        ManageDevice = 24,

        /// <summary>
        /// View crypto device api
        /// </summary>
        ViewDevice = 25,

        /// <summary>
        /// Allows creating a new certificate order for a pre approved certificate
        /// </summary>
        CreatePreApprovedOrder = 26,

        /// <summary>
        /// Allows the retrieval of videoconference events notifications
        /// </summary>
        NotifyVideoConferenceEvents = 27,

        /// <summary>
        /// Allows view registration agents
        /// </summary>
        ViewRegistrationAgents = 28,

        /// <summary>
        /// Allows manage registration agents
        /// </summary>
        ManageRegistrationAgents = 29,

        /// <summary>
        /// Allows view certificate type
        /// </summary>
        ViewCertificateType = 30,

        /// <summary>
        /// Allows manage certificate type
        /// </summary>
        ManageCertificateType = 31,

        /// <summary>
        /// Allows view certification authority
        /// </summary>
        ViewCertificationAuthority = 32,

        /// <summary>
        /// Allows manage certification authority
        /// </summary>
        ManageCertificationAuthority = 33,

        /// <summary>
        /// Allows view registration authority
        /// </summary>
        ViewRegistrationAuthority = 34,

        /// <summary>
        /// Allows manage registration authority
        /// </summary>
        ManageRegistrationAuthority = 35,

        /// <summary>
        /// Allows view registration place
        /// </summary>
        ViewServicePlace = 36,

        /// <summary>
        /// Allows manage registration place
        /// </summary>
        ManageServicePlace = 37,

        /// <summary>
        /// Allows to send instructions to the holder to issue the certificate
        /// </summary>
        SendCertificateIssueInstructions = 38,

        /// <summary>
        /// Allows to remove the order lock
        /// </summary>
        UnlockOrder = 39,

        /// <summary>
        /// Allows to unlink confirmation users from the order
        /// </summary>
        UnlinkConfirmation = 40,

        /// <summary>
        /// Allows to unlink confirmation users from the order without the reauthentication
        /// </summary>
        ForceUnlinkConfirmation = 41,

        /// <summary>
        /// Allows to get a protected (encrypted) key 1
        /// </summary>
        GetProtectedIssueKeyOne = 42,

        /// <summary>
        /// Allows to manage order
        /// </summary>
        ManageOrder = 43,

        /// <summary>
        /// Allows to manage users
        /// </summary>
        ManageUsers = 44,

        /// <summary>
        /// Allows to get a protected (encrypted) key 1 in validation state
        /// </summary>
        GetValidationProtectedIssueKeyOne = 45,

        /// <summary>
        /// Allows to issue certificate with invalid captcha
        /// </summary>
        IssueCertificateWithoutCaptcha = 46,

        /// <summary>
        /// Allows manage holder type
        /// </summary>
        ManageHolderType = 47,

        /// <summary>
        /// Allows edit holder order on customer account screen
        /// </summary>
        EditOrderCustomerAccount = 48,

        /// <summary>
        /// Allows to view customer account data
        /// </summary>
        ViewCustomerAccount = 49,

        /// <summary>
        /// Allows to manage customer account data
        /// </summary>
        ManageCustomerAccount = 50,

        /// <summary>
        /// Allows do Serpro cnpj enterprise query
        /// </summary>
        QuerySerproCnpjEnterprise = 51,

        /// <summary>
        /// Allows do Rfb query
        /// </summary>
        QueryRfb = 52,

        /// <summary>
        /// Allows to unlink validation users from the order without the reauthentication
        /// </summary>
        ForceUnlinkValidation = 53,

        /// <summary>
        /// Allows to unlink validation users from the order
        /// </summary>
        UnlinkValidation = 54,

        /// <summary>
        /// Allows performing BioAC query
        /// </summary>
        PerformBiometricsBioACQuery = 55,

        /// <summary>
        /// Allows to retrieve BioPS events notifications
        /// </summary>
        NotifyPSBioEvents = 56,

        /// <summary>
        /// Allows to evaluate biometrics
        /// </summary>
        EvaluateBiometrics = 57,

        /// <summary>
        /// Allows to view SAF from a certificate order
        /// </summary>
        ViewSaf = 58,

        /// <summary>
        /// Allows to manage SAF and tax id association
        /// </summary>
        ManageSaf = 59,

        /// <summary>
        /// Allows to check if a holder has an Norletra Biometric enrollment
        /// </summary>
        CheckBioEnrollment = 60,

        /// <summary>
        /// Allows to view certificate order status transitions
        /// </summary>
        ViewOrderStatusTransitions = 61,

        /// <summary>
        /// Allows to cancel a certificate order
        /// </summary>
        CancelOrder = 62,

        /// <summary>
        /// Allows to suspect a certificate order
        /// </summary>
        SuspectOrder = 63,

        /// <summary>
        /// Allows to unsuspect an automatic SAF suspected certificate order
        /// </summary>
        UnsuspectAutomaticSafOrder = 64,

        /// <summary>
        /// Allows to view webhook notifications
        /// </summary>
        ViewWebhookNotifications = 65,

        /// <summary>
        /// Allows manage daily reports
        /// </summary>
        ManageDailyReports = 66,

        /// <summary>
        /// Allows view daily reports
        /// </summary>
        ViewDailyReports = 67,

        /// <summary>
        /// Allows request document validation notifications
        /// </summary>
        NotifyDocumentValidationsEvents = 68,

        /// <summary>
        /// Allows enroll biometrics
        /// </summary>
        EnrollBiometrics = 69,

        /// <summary>
        /// Allows authenticate biometrics
        /// </summary>
        AuthenticateBiometrics = 70,

        /// <summary>
        /// Allows approve biometrics
        /// </summary>
        ApproveBiometrics = 71,

        /// <summary>
        /// Allows to authenticate registration agent certificate
        /// </summary>
        AuthenticateRegistrationAgentCertificate = 72,

        /// <summary>
        /// Allows to approve a certificate
        /// </summary>
        ApproveCertificate = 73,

        /// <summary>
        /// Allows to upload registration agent certificate
        /// </summary>
        UploadRegistrationAgentCertificate = 74,

        /// <summary>
        /// Allows to confirm an order as a certification authority coordinator
        /// </summary>
        AllowCertificationAuthorityConfirmation = 75,

        /// <summary>
        /// Allows to view CAR reports
        /// </summary>
        ViewCarReports = 76,

        /// <summary>
        /// Allows to view orders summary report
        /// </summary>
        ViewOrdersReport = 77,

        /// <summary>
        /// Allows to view order transaction report
        /// </summary>
        ViewOrderTransactionsReport = 78,

        /// <summary>
        /// Allows to view personal orders
        /// </summary>
        ViewSelfOrders = 79,

        /// <summary>
        /// Allows to remove an alert flag
        /// </summary>
        UnflagAlert = 80,

        /// <summary>
        /// Allows to view issuance alerts
        /// </summary>
        ViewAlerts = 81,

        /// <summary>
        /// Allows to use the coordinator can force the approval
        /// </summary>
        AllowForceApprove = 82,

        /// <summary>
        /// Allows to view root configuration
        /// </summary>
        ViewRootConfiguration = 83,

        /// <summary>
        /// Allows to manage root configuration
        /// </summary>
        ManageRootConfiguration = 84,

        /// <summary>
        /// Allows to fillin pre video identification information
        /// </summary>
        FillPreVideoIdentificationInformation = 85,

        /// <summary>
        /// Allows to upload PEP files
        /// </summary>
        ManagePep = 86,

        /// <summary>
        /// Allows to see the private key extraction audit report
        /// </summary>
        ViewDeviceAuditReport = 87,

        /// <summary>
        /// Allows to release face authentication attempts
        /// </summary>
        ReleaseFaceAuthenticationAttempts = 88,

        /// <summary>
        /// Allows to view PEP names
        /// </summary>
        ViewPepNames = 89,

        /// <summary>
        /// Allows to change order issue type
        /// </summary>
        ChangeOrderIssueType = 90,

        /// <summary>
        /// Allows to release pre-validation attempts
        /// </summary>
        ReleasePreValidationAttempts = 91,
        // Members the site (006) uses.
        AP10_ListarLocaisDeAtendimento = 92,
        AP11_CriarLocalDeAtendimento = 93,
        AP15_ViewWebhooks = 94,
        AUTHORITY_ADMINISTER = 95,
        AUTHORITY_VIEW_DETAILS = 96,
        AddRA = 97,
        AddRAGA = 98,
        AgentEncryptionCertificateLog = 99,
        AgentUpdateSelf = 100,
        ApproveRAGACert = 101,
        AuSysConfigDetail = 102,
        AuSysConfigUpdate = 103,
        CERTIFICATE_AUTHENTICATE = 104,
        CERTIFICATE_TYPE_ADMINISTER = 105,
        CUSTOMER_ACCOUNT_ADMINISTER = 106,
        CUSTOMER_ACCOUNT_VIEW_DETAILS = 107,
        CertificateDeRevoke = 108,
        CertificateDetail = 109,
        CertificateDetailHistory = 110,
        CertificateList = 111,
        CertificateProfileActivate = 112,
        CertificateProfileCreate = 113,
        CertificateProfileDeactivate = 114,
        CertificateProfileDetail = 115,
        CertificateProfileList = 116,
        CertificateProfileSearch = 117,
        CertificateProfileUpdate = 118,
        CertificateRevoke = 119,
        CertificateSegmentExclusion = 120,
        CertificateSegmentInclusion = 121,
        CertificateSourceDataAdd = 122,
        CertificateSourceDataDetail = 123,
        CertificateSourceDataDetailHistory = 124,
        CertificateSourceDataList = 125,
        CertificateSourceDataRemove = 126,
        CertificateSourceDataUpdate = 127,
        CertificateUpdate = 128,
        ConsultarConfiguracoesRaiz = 129,
        CreateDevicesCheckpoint = 130,
        Dashboard = 131,
        EditarConfiguracoesRaiz = 132,
        EditarSaf = 133,
        EmitirCertificado = 134,
        EncryptionCertificateDetail = 135,
        EncryptionCertificateDetailHistory = 136,
        EncryptionCertificateHealthCheckQR = 137,
        EncryptionCertificateList = 138,
        EncryptionCertificateMigrate = 139,
        EncryptionCertificateMigrationDetail = 140,
        EncryptionCertificateMigrationList = 141,
        EncryptionCertificateMigrationListSchedule = 142,
        EncryptionCertificatePolicyAdd = 143,
        EncryptionCertificatePolicyRemove = 144,
        EncryptionCertificatePolicyUpdate = 145,
        EncryptionCertificateRemove = 146,
        EncryptionCertificateSearch = 147,
        EnrollRAGA = 148,
        GeneratePkiBrazilReport = 149,
        GerirCertificado = 150,
        GetCertificateRAGA = 151,
        GetPkiBrazilReport = 152,
        GoalList = 153,
        ListDevices = 154,
        ListDevicesAudit = 155,
        ListRA = 156,
        ListRAGA = 157,
        ListSuspects = 158,
        ManageBiometricsClnServer = 159,
        ManageHolderTypes = 160,
        ManageSuspects = 161,
        MsgBoardCreate = 162,
        MsgBoardDelete = 163,
        MsgBoardDetail = 164,
        MsgBoardItems = 165,
        MsgBoardList = 166,
        MsgBoardSearch = 167,
        MsgBoardUpdate = 168,
        MsgBoardUserData = 169,
        ObterRelatorioCar = 170,
        ObterRelatorioEmissao = 171,
        ObterRelatorioPedidos = 172,
        ObterRelatorioTransacoes = 173,
        ObterSaf = 174,
        OrderAgentList = 175,
        OrderCertificateAdd = 176,
        OrderCertificateFraudConditionAccepted = 177,
        OrderCertificateList = 178,
        OrderCertificateRemove = 179,
        OrderCertificateUpdate = 180,
        OrderCreateEmailAddress = 181,
        OrderCreateEmailConfirmation = 182,
        OrderCreateScheduleValidation = 183,
        OrderCreateWithPresencialBiometrics = 184,
        OrderDetail = 185,
        OrderForceCancel = 186,
        OrderForceValidate = 187,
        OrderList = 188,
        OrderPendingList = 189,
        OrderPendingSelfList = 190,
        OrderSelfConfirm = 191,
        OrderSelfDetail = 192,
        OrderSelfList = 193,
        OrderSelfPrintQueue = 194,
        OrderSelfReject = 195,
        OrderSelfReturn = 196,
        OrderSelfValidate = 197,
        OrderSelfValidation = 198,
        OrderUpdate = 199,
        Orders_Create = 200,
        Orders_CreateAndApprove = 201,
        Orders_ReadAttributes = 202,
        Orders_Validate = 203,
        RequestAuthentication = 204,
        RequestOnboarding = 205,
        RootCertificateDetail = 206,
        RootCertificateUpdate = 207,
        SelfValidation = 208,
        SerialNumberList = 209,
        SubscriptionOrderHistory = 210,
        SubscriptionUpdate = 211,
        TenantCreate = 212,
        UpdateCertificate = 213,
        UseVideoIdentification_External_OnRa = 214,
        ViewEvents = 215,
        VisualizarSolicitacao = 216,
        Activity = 217,
        CreateOrder = 218,
        EnrollOwnSelfie = 219,
        PE_Confirmacao = 220,
        PE_Consulta_Status_Pedidos = 221,
        PE_Consultar_Pedidos = 222,
        PE_Consultar_Pedidos_Proprios = 223,
        PE_Consultar_TodosAlertas = 224,
        PE_Default = 225,
        PE_Webhook_Hablitar_Biometria = 226,
        Pep_SeeMaskedList = 227,
        PerformHolderVerification = 228,
        Purge = 229,
        EditApplication = 230,
        OrderSelect = 231,
        OrderValidating = 232,
        PE_AlterarContaCliente = 233,
        PE_Atualiza_Biometria = 234,
        PE_Confirmacao_Desvincular = 235,
        PE_Confirmacao_Desvincular_Forcar = 236,
        PE_Edicao_Emissao_Certificados = 237,
        PE_Pedidos_Cancelar = 238,
        PE_Pedidos_Desbloquear = 239,
        PE_Permitir_Consulta_CNPJ = 240,
        PE_Realizar_Pagamentos = 241,
        PE_Renovacao = 242,
        PE_Revogar_Certificado = 243,
        PE_Validacao = 244,
        PE_Validacao_AceiteTermo = 245,
        PE_Validacao_Bypass_Autenticacao_Facial = 246,
        PE_Validacao_Desvincular = 247,
        PE_Validacao_Desvincular_Forcar = 248,
        PE_Validacao_IniciarEmissao = 249,
        PE_Validacao_Remover_Flag_Atencao = 250,
        PE_Validacao_Remover_Flag_Suspeito_Automatico = 251,
        PE_Validacao_Reparo = 252,
        PE_Validacao_SuspeitoManual = 253,
        PE_Visualizar_Chave1_Emissao_Operador = 254,
        PE_Visualizar_Chave1_Emissao_Todos = 255,
        RE_Notificacao_Pedidos = 256,
        ReadOrder = 257,
        ViewApplicationConfiguration = 258,
        // The engine's (092) names, checked by name on its user, invite, subscription, application, key, admin,
        // event and child-integration routes: values of their own after the site's.
        FrameworkReadUsers = 259, Update = 260, ManageInvites = 261, View = 262, ManageMembers = 263, ViewMembers = 264,
        ViewWorkspaceAdministration = 265, Administer = 266, ViewAgentActivity = 267, ManageSubscription = 268,
        ViewAccess = 269, Add = 270, Edit = 271, AccessParentIntegration = 272,
    }
}
