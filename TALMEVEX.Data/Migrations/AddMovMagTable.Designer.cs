using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using TALMEVEX.Data;

#nullable disable

namespace TALMEVEX.Data.Migrations
{
    [DbContext(typeof(TALMEVEXContext))]
    [Migration("20211119182450_AddMovMagTable")]
    partial class AddMovMagTable
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("TALMEVEX.Data.DbModels.MaterialModel", b =>
                {
                    b.Property<int>("MatID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MatID"));

                    b.Property<DateTime>("ApprovDate")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("datetime")
                        .HasDefaultValueSql("(getdate())");

                    b.Property<string>("ApprovUser")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)")
                        .HasDefaultValueSql("('')");

                    b.Property<decimal>("LMm")
                        .HasColumnType("decimal(18,3)")
                        .HasColumnName("L_mm");

                    b.Property<string>("MatDesc")
                        .IsRequired()
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(500)
                        .HasColumnType("nvarchar(500)")
                        .HasDefaultValueSql("('')")
                        .HasComment("Description");

                    b.Property<int>("MatExtCode")
                        .HasColumnType("int");

                    b.Property<decimal>("TMm")
                        .HasColumnType("decimal(18,3)")
                        .HasColumnName("T_mm");

                    b.Property<decimal>("WMm")
                        .HasColumnType("decimal(18,3)")
                        .HasColumnName("W_mm");

                    b.HasKey("MatID");

                    b.HasIndex(new[] { "MatExtCode" }, "Idx_Materials_MatExtCode_Unique")
                        .IsUnique();

                    b.ToTable("Materials");
                });

            modelBuilder.Entity("TALMEVEX.Data.DbModels.MovMagModel", b =>
                {
                    b.Property<int>("MovID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("MovID"));

                    b.Property<DateTime>("DtRec")
                        .HasColumnType("datetime2");

                    b.Property<int>("QtyRec")
                        .HasColumnType("int");

                    b.Property<int>("RemnID")
                        .HasColumnType("int");

                    b.HasKey("MovID");

                    b.HasIndex("RemnID");

                    b.ToTable("MovMag");
                });

            modelBuilder.Entity("TALMEVEX.Data.DbModels.RemnantsModel", b =>
                {
                    b.Property<int>("RemnID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int");

                    SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("RemnID"));

                    b.Property<DateTime>("DtMod")
                        .HasColumnType("datetime2");

                    b.Property<decimal>("LMm")
                        .HasColumnType("decimal(18,3)");

                    b.Property<string>("Location")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("MatID")
                        .HasColumnType("int");

                    b.Property<string>("Note")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("QtyAvail")
                        .HasColumnType("int");

                    b.Property<decimal>("TMm")
                        .HasColumnType("decimal(18,3)");

                    b.Property<decimal>("WMm")
                        .HasColumnType("decimal(18,3)");

                    b.HasKey("RemnID");

                    b.HasIndex("MatID");

                    b.ToTable("RemnantsList");
                });

            modelBuilder.Entity("TALMEVEX.Data.DbModels.MovMagModel", b =>
                {
                    b.HasOne("TALMEVEX.Data.DbModels.RemnantsModel", "RemnantNav")
                        .WithMany()
                        .HasForeignKey("RemnID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("RemnantNav");
                });

            modelBuilder.Entity("TALMEVEX.Data.DbModels.RemnantsModel", b =>
                {
                    b.HasOne("TALMEVEX.Data.DbModels.MaterialModel", "MaterialNav")
                        .WithMany("RemnantNav")
                        .HasForeignKey("MatID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("MaterialNav");
                });

            modelBuilder.Entity("TALMEVEX.Data.DbModels.MaterialModel", b =>
                {
                    b.Navigation("RemnantNav");
                });
#pragma warning restore 612, 618
        }
    }
}
