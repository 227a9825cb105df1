using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Pomelo.EntityFrameworkCore.MySql.Metadata;
using TELVANOR;

#nullable disable

namespace TELVANOR.Migrations
{
    [DbContext(typeof(AuditPackageMySQLContext))]
    [Migration("20260828230236_JIDsUpdate")]
    partial class JIDsUpdate
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            MySqlModelBuilderExtensions.AutoIncrementColumns(modelBuilder);

            modelBuilder.Entity("ESDC.TaxCoreApi.models.AuditDbPackages", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<DateTime?>("CloseDay")
                        .HasColumnType("datetime(6)");

                    b.Property<DateTime?>("Created")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("IV")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("InvoiceNumber")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Payload")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<DateTime?>("SentToAPI")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("readableInvoice")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("status")
                        .HasColumnType("int");

                    b.HasKey("id");

                    b.HasIndex("status")
                        .HasDatabaseName("idx_audit_status");

                    b.ToTable("AuditDbPackages");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.CertificateModel", b =>
                {
                    b.Property<string>("SERIALNUMBER")
                        .HasColumnType("varchar(255)");

                    b.Property<string>("C")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("CN")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("L")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("O")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("OU")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("S")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("STREET")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("TaxCoreApiUrl")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("SERIALNUMBER");

                    b.ToTable("CertificateModels");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.Endpoints", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<string>("root")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("taxCoreApi")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("taxpayerAdminPortal")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("vsdc")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("id");

                    b.ToTable("Endpoints");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.Languages", b =>
                {
                    b.Property<string>("language")
                        .HasColumnType("varchar(255)");

                    b.HasKey("language");

                    b.ToTable("Languages");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.LastSignedInvoice", b =>
                {
                    b.Property<string>("Uid")
                        .HasColumnType("varchar(255)");

                    b.Property<DateTime?>("DateWhenSigned")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("InvoiceData")
                        .HasColumnType("longtext");

                    b.Property<string>("InvoiceNumber")
                        .HasColumnType("longtext");

                    b.Property<string>("ReqId")
                        .HasColumnType("longtext");

                    b.HasKey("Uid");

                    b.ToTable("LastSignedInvoices");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.ModelErrorsEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("JsonData")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("Id");

                    b.ToTable("ModelErrorsEntities");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.NTPServerUrl", b =>
                {
                    b.Property<string>("NtpServerUrl")
                        .HasColumnType("varchar(255)");

                    b.HasKey("NtpServerUrl");

                    b.ToTable("NTPServerUrls");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.NtpSyncTime", b =>
                {
                    b.Property<DateTime>("LastSyncTime")
                        .HasColumnType("datetime(6)");

                    b.HasKey("LastSyncTime");

                    b.ToTable("NtpSyncTimes");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.SandboxUrlOperations+UrlEntity", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("Url")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("Id");

                    b.ToTable("Urls");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.TaxCoreConfiguration", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<string>("city")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("country")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("environmentName")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("logo")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("ntpServer")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("organizationName")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("serverTimeZone")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("street")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("id");

                    b.ToTable("Configuration");
                });

            modelBuilder.Entity("ESDC.TaxCoreApi.models.VerificationURL", b =>
                {
                    b.Property<string>("VerificationUrl")
                        .HasColumnType("varchar(255)");

                    b.HasKey("VerificationUrl");

                    b.ToTable("VerificationURLs");
                });

            modelBuilder.Entity("ESDC.Token", b =>
                {
                    b.Property<string>("AccessToken")
                        .HasColumnType("varchar(255)");

                    b.Property<DateTimeOffset>("AccessTokenExpiresAt")
                        .HasColumnType("datetime(6)");

                    b.HasKey("AccessToken");

                    b.ToTable("AccessToken");
                });

            modelBuilder.Entity("MyObject", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<int>("groupId")
                        .HasColumnType("int");

                    b.Property<DateTime>("validFrom")
                        .HasColumnType("datetime(6)");

                    b.HasKey("id");

                    b.ToTable("MyObjects");
                });

            modelBuilder.Entity("TELVANOR.AuditDbPackageStorage", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<DateTime?>("CloseDay")
                        .HasColumnType("datetime(6)");

                    b.Property<DateTime?>("Created")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("IV")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("InvoiceNumber")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Payload")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<DateTime?>("SentToAPI")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("readableInvoice")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("status")
                        .HasColumnType("int");

                    b.HasKey("id");

                    b.HasIndex("Created")
                        .HasDatabaseName("idx_audit_created");

                    b.ToTable("AuditDbPackagesStorage");
                });

            modelBuilder.Entity("TELVANOR.AuditDbPackagesArchiveDaily", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("DailyJSON")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<DateOnly>("ForDate")
                        .HasColumnType("date");

                    b.Property<DateTime?>("LastInvoiceCreated")
                        .HasColumnType("datetime(6)");

                    b.HasKey("Id");

                    b.ToTable("AuditDbPackagesArchiveDaily");
                });

            modelBuilder.Entity("TELVANOR.models.AuditDbPackagesArchiveDailyCalculate", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<decimal>("A")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("A_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("A_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("A_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("A_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("A_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("B")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("B_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("B_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("B_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("B_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("B_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("C")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("C_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("C_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("C_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("C_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("C_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("E")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("E_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("E_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("E_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("E_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("E_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("F")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("F_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("F_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("F_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("F_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("F_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("InvoicesCounter")
                        .HasColumnType("decimal(65,30)");

                    b.Property<int>("InvoicesRefoundCounter")
                        .HasColumnType("int");

                    b.Property<DateTime?>("LastInvoiceCreatedAdded")
                        .HasColumnType("datetime(6)");

                    b.Property<decimal>("N")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("N_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("N_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("N_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("N_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("N_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("P")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("P_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("P_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("P_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("P_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("P_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentCard")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentCardRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentCash")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentCashRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentCheck")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentCheckRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentMobileMoney")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentMobileMoneyRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentOther")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentOtherRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentSUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentSUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentVoucherr")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentVoucherrRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentWireTransfer")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("PaymentWireTransferRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("T")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("T_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("T_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("T_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("T_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("T_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("TaxSum")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("TaxSumRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("Ђ")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("Ђ_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Ђ_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("Ђ_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("Ђ_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("Ђ_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("Г")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("Г_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Г_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("Г_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("Г_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("Г_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("Ж")
                        .HasColumnType("decimal(65,30)");

                    b.Property<string>("Ж_Label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("Ж_Rate")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<decimal>("Ж_Refund")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("Ж_SUM")
                        .HasColumnType("decimal(65,30)");

                    b.Property<decimal>("Ж_SUMRefund")
                        .HasColumnType("decimal(65,30)");

                    b.HasKey("Id");

                    b.ToTable("AuditDbPackagesArchiveDailyCalculate");
                });

            modelBuilder.Entity("TELVANOR.models.AutoPrint", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<bool>("Print")
                        .HasColumnType("tinyint(1)");

                    b.HasKey("Id");

                    b.ToTable("AutoPrint");
                });

            modelBuilder.Entity("TELVANOR.models.DMVC", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("dmvc")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("Id");

                    b.ToTable("DMVC");
                });

            modelBuilder.Entity("TELVANOR.models.DeviceSerialNumber", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("SerialNumber")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.HasKey("Id");

                    b.ToTable("DeviceSerialNumber");
                });

            modelBuilder.Entity("TELVANOR.models.JIDs", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("Created")
                        .HasColumnType("datetime(6)");

                    b.Property<string>("EnciptJID")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("EnciptJID2")
                        .HasColumnType("longtext");

                    b.Property<string>("JID")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<DateTime?>("LastUpdated")
                        .HasColumnType("datetime(6)");

                    b.HasKey("Id");

                    b.ToTable("JIDs");
                });

            modelBuilder.Entity("TELVANOR.models.PrinterSettings", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("Id"));

                    b.Property<string>("Font")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("LeftMargin")
                        .HasColumnType("int");

                    b.Property<int>("LeftMarginQRCode")
                        .HasColumnType("int");

                    b.Property<string>("PageSettings")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<string>("PrinterName")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<float>("SizeFont")
                        .HasColumnType("float");

                    b.Property<int>("TopMargin")
                        .HasColumnType("int");

                    b.HasKey("Id");

                    b.ToTable("PrinterSettings");
                });

            modelBuilder.Entity("TaxCategory", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<int>("categoryType")
                        .HasColumnType("int");

                    b.Property<int>("myObjectId")
                        .HasColumnType("int");

                    b.Property<string>("name")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("orderId")
                        .HasColumnType("int");

                    b.Property<DateTime>("validFrom")
                        .HasColumnType("datetime(6)");

                    b.HasKey("id");

                    b.HasIndex("myObjectId");

                    b.ToTable("TaxCategories");
                });

            modelBuilder.Entity("TaxRate", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    MySqlPropertyBuilderExtensions.UseMySqlIdentityColumn(b.Property<int>("id"));

                    b.Property<int>("categoryType")
                        .HasColumnType("int");

                    b.Property<int>("groupId")
                        .HasColumnType("int");

                    b.Property<string>("label")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("myObjectId")
                        .HasColumnType("int");

                    b.Property<string>("name")
                        .IsRequired()
                        .HasColumnType("longtext");

                    b.Property<int>("orderId")
                        .HasColumnType("int");

                    b.Property<decimal>("rate")
                        .HasColumnType("decimal(10,2)");

                    b.Property<int>("taxCategoryId")
                        .HasColumnType("int");

                    b.Property<DateTime>("validFrom")
                        .HasColumnType("datetime(6)");

                    b.HasKey("id");

                    b.HasIndex("taxCategoryId");

                    b.ToTable("TaxRates");
                });

            modelBuilder.Entity("TaxCategory", b =>
                {
                    b.HasOne("MyObject", "MyObject")
                        .WithMany("taxCategories")
                        .HasForeignKey("myObjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("MyObject");
                });

            modelBuilder.Entity("TaxRate", b =>
                {
                    b.HasOne("TaxCategory", "TaxCategory")
                        .WithMany("taxRates")
                        .HasForeignKey("taxCategoryId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("TaxCategory");
                });

            modelBuilder.Entity("MyObject", b =>
                {
                    b.Navigation("taxCategories");
                });

            modelBuilder.Entity("TaxCategory", b =>
                {
                    b.Navigation("taxRates");
                });
#pragma warning restore 612, 618
        }
    }
}
