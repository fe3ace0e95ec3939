using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using JalbeRa.Structures;


namespace JalbeRa.AppCode
{
    /// <summary>
    /// Thin wrappers over SqlClient. Each one opens the connection if needed, leaves it open
    /// afterwards, and rethrows errors as plain exceptions that carry only the message, except
    /// OpenDBConnection, whose callers read a failure from pResult and pMessage to try another
    /// connection.
    /// </summary>
    public class DataBase
    {
        //Open database connection
        public void OpenDBConnection(ref SqlConnection SQLDBConnection, ref string pMessage, ref int pResult)
        {
            pResult = 0;
            pMessage = string.Empty;

            try
            {
                if (SQLDBConnection.State != ConnectionState.Open)
                {
                    SQLDBConnection.Open();
                }//End if
            }

            catch (Exception ex)
            {
                pResult = 1;
                pMessage = ex.Message;
            }
        }//End sub OpenDBConnection

        //Execute SQL instruction
        public void ExecuteInstruction(ref SqlConnection SQLDBConnection, string pInstruction, ref string pMessage, ref int pResult)
        {
            pResult = 0;
            pMessage = string.Empty;

            SqlCommand SQLDBCommand = new SqlCommand(pInstruction, SQLDBConnection);
            SQLDBCommand.CommandType = CommandType.Text;

            // The open happens outside the try, so a failure here throws raw, without setting
            // pResult or pMessage.
            if (SQLDBConnection.State != ConnectionState.Open)
            {
                SQLDBConnection.Open();
            }//End if

            try
            {
                SQLDBCommand.ExecuteNonQuery();
            }

            catch (Exception ex)
            {
                pResult = 1;
                pMessage = ex.Message;
                throw new Exception("Error to execute ExecuteInstruction " + ex.Message);
            }

            finally
            {
                //Dispose object
                SQLDBCommand.Dispose();
            }
        }//End ExecuteInstruction

        //Get data from database
        public void GetDBData(ref SqlConnection SQLDBConnection, ref DataTable pDataResult, string pInstruction, ref string pMessage, ref int pResult)
        {
            pResult = 0;
            pMessage = string.Empty;

            SqlDataReader SQLDataReader = null;
            SqlCommand SQLDBCommand = new SqlCommand(pInstruction, SQLDBConnection);
            SQLDBCommand.CommandType = CommandType.Text;

            if (SQLDBConnection.State != ConnectionState.Open)
            {
                SQLDBConnection.Open();
            }//End if

            try
            {
                //We use the method ExecuteReader object in this case to return results from the table 

                //Get the SQLDataReader
                SQLDataReader = SQLDBCommand.ExecuteReader();

                //Verificar si existen filas
                if (SQLDataReader.HasRows == false)
                {
                    pResult = 9;
                }
                else
                {
                    pDataResult.Load(SQLDataReader);
                }//End if
            }

            catch (Exception ex)
            {
                pResult = 1;
                pMessage = ex.Message;
                throw new Exception("Error to execute GetDBData " + ex.Message);
            }

            finally
            {
                //Close SQL data readre
                if (SQLDataReader != null)
                {
                    SQLDataReader.Dispose();
                }
                //Dispose object
                SQLDBCommand.Dispose();
            }//End finally
        }//End Sub GetDBData

        //Get one row data
        public void GetOneValue(ref SqlConnection SQLDBConnection, string pInstruction, ref string pValue, ref string pMessage, ref int pResult)
        {
            pResult = 0;
            pMessage = string.Empty;

            SqlDataReader SQLDataReader = null;
            SqlCommand SQLDBCommand = new SqlCommand(pInstruction, SQLDBConnection);
            SQLDBCommand.CommandType = CommandType.Text;

            if (SQLDBConnection.State != ConnectionState.Open)
            {
                SQLDBConnection.Open();
            }//End if

            try
            {
                //We use the method ExecuteReader object in this case to return results from the table 

                //Get the SQLDataReader
                SQLDataReader = SQLDBCommand.ExecuteReader();

                //Verificar si existen filas
                if (SQLDataReader.HasRows == false)
                {
                    pResult = 1;
                }
                else
                {
                    //Read the rows recovered
                    while (SQLDataReader.Read())
                    {
                        //Get data
                        if (!(SQLDataReader.IsDBNull(0)))
                        {

                            //Value found
                            pResult = 0;

                            pValue = SQLDataReader.GetString(0);
                        }
                        else
                        {
                            pResult = 1; //Value not found
                        }
                    }//End while Read data
                }//End if Records found
            }

            catch (Exception ex)
            {
                pResult = 1;
                pMessage = ex.Message;
                // This message includes the full exception text, unlike the other methods, which
                // pass only the message.
                throw new Exception("Error to execute GetOneValue " + ex);
            }

            finally
            {
                //Close SQL data readre
                if (SQLDataReader != null)
                {
                    SQLDataReader.Dispose();
                }
                //Dispose object
                SQLDBCommand.Dispose();
            }//End finally
        }//End Sub GetOneValue

        //Recover one binary value from data base.
        public void GetOneBinaryValue(ref SqlConnection SQLDBConnection, string pInstruction, ref byte[] pValue, ref string pMessage, ref int pResult)
        {
            pResult = 0;
            pMessage = string.Empty;

            SqlDataReader SQLDataReader = null;
            SqlCommand SQLDBCommand = new SqlCommand(pInstruction, SQLDBConnection);
            SQLDBCommand.CommandType = CommandType.Text;

            if (SQLDBConnection.State != ConnectionState.Open)
            {
                SQLDBConnection.Open();
            }//End if

            try
            {
                //We use the method ExecuteReader object in this case to return results from the table 

                //Get the SQLDataReader
                SQLDataReader = SQLDBCommand.ExecuteReader();

                //Verificar si existen filas
                if (SQLDataReader.HasRows == false)
                {
                    pResult = 1;
                }
                else
                {
                    //Read the rows recovered
                    while (SQLDataReader.Read())
                    {
                        //Get data
                        if (!(SQLDataReader.IsDBNull(0)))
                        {
                            pResult = 0;

                            long retval;
                            long startIndex = 0;//Select from the initial position

                            //Get length's byte array
                            retval = SQLDataReader.GetBytes(0, 0, null, 0, int.MaxValue);

                            //Redefine the byte array length
                            pValue = new byte[retval];

                            //Read the bytes into the byte() array
                            retval = SQLDataReader.GetBytes(0, startIndex, pValue, 0, pValue.Length);

                        }
                        else
                        {
                            // On NULL, pValue keeps whatever the caller passed in.
                            pResult = 1; //Value not found
                        }
                    }//End while Read data
                }//End if Records found
            }

            catch (Exception ex)
            {
                pResult = 1;
                pMessage = ex.Message;
                throw new Exception("Error to execute GetOneBinaryValue " + ex.Message);
            }

            finally
            {
                //Close SQL data readre
                if (SQLDataReader != null)
                {
                    SQLDataReader.Dispose();
                }
                //Dispose object
                SQLDBCommand.Dispose();
            }//End finally
        }//End Sub GetOneBinaryValue

        //Close DB Connection
        public void CloseDBConnection(ref SqlConnection SQLDBConnection, ref string pMessage, ref int pResult)
        {
            pResult = 0;
            pMessage = string.Empty;

            try
            {
                if (SQLDBConnection.State == ConnectionState.Open)
                {
                    SQLDBConnection.Close();
                }
            }

            catch (Exception ex)
            {
                pResult = 1;
                pMessage = ex.Message;
                throw new Exception("Error to execute CloseDBConnection " + ex.Message);
            }
        }//End Sub CloseDBConnection


    }//End Class
}//End Namespace
