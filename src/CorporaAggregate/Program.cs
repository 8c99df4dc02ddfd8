/*
 * Loads two SQL Server result sets into in-memory tables and prints their row counts. Main runs
 * the two queries in sequence. Each query opens its own connection from the shared connection
 * string and runs inside its own try block, so a failure in the first still lets the second run.
 * The program then waits for a line of input before exiting.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace CorporaAggregate
{
    class Program
    {
        /// <summary>
        /// The CORPORA_DB environment variable takes precedence, and the literal is used only when
        /// it is unset.
        /// </summary>
        static readonly string ConnectionString = Environment.GetEnvironmentVariable("CORPORA_DB") ?? "DATA SOURCE=sql-main.example;UID=<DB_USER>;PWD=<DB_PASSWORD>;DATABASE=Corpora_6;";

        static void Main(string[] args)
        {
            // dt receives the second query's rows and dt1 the first's, and either stays empty if
            // its query fails.
            DataTable dt = new DataTable();
            DataTable dt1 = new DataTable();
            try
            {
                string sqlCmd = "select * from categories_tokens_real_wide";
                using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = sqlConnection;
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = sqlCmd;
                        // Zero lets the command wait indefinitely instead of timing out after the
                        // default 30 seconds.
                        cmd.CommandTimeout = 0;

                        Console.WriteLine("requesting real tokens from DB at " + DateTime.Now.ToShortTimeString());
                        using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(cmd))
                        {
                            sqlDataAdapter.Fill(dt1);
                        }
                        Console.WriteLine("Got real tokens reply from DB (" + dt1.Rows.Count + ")");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is printed, and execution continues with the second
                // query.
                Console.WriteLine("err: categories_tokens_real_wide \n" + ex.Message);
            }

            try
            {
                // The subquery keeps only rows whose category has a depth from 1 to 3 inclusive.
                string sqlCmd = "select * from categories_tribe_top3 where categoryid in (select id from categories where depth between 1 and 3)";
                using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = sqlConnection;
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = sqlCmd;
                        cmd.CommandTimeout = 0;

                        Console.WriteLine("requesting cat tribe tokens from DB at " + DateTime.Now.ToShortTimeString());
                        using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(cmd))
                        {
                            sqlDataAdapter.Fill(dt);
                        }
                        Console.WriteLine("Got cat tribe reply from DB (" + dt.Rows.Count + ")");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("err: cat tribe \n" + ex.Message);
            }

            // Keeps the console open until Enter is pressed.
            Console.ReadLine();
        }
    }
}
