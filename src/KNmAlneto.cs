/*
 * Exposes to COM clients a Midas IAppServer together with the IKNmAlneto operations, forwarding
 * each call to a WCF channel for the IKNmAlnetoWCF contract held in com. Callers must call
 * Set_Appserver to build the channel and then ProgramLogin, whose input is saved so
 * InicializaServer can rebuild the channel and replay the login after a lost connection. Service
 * faults and other exceptions are turned into COMException. Some methods reconnect and retry once
 * on CommunicationException or TimeoutException, while the rest report an inactivity message.
 * DBNull arguments from COM are sent as one-element arrays holding an empty string.
 */
using System;
using System.ServiceModel;
using KactusDiscovery;
using System.Runtime.InteropServices;

namespace KNmAlnetoBD
{
    /// <summary>
    /// AutoDual publishes the class's public methods as a dual COM interface, and the ProgId is the
    /// name COM clients use to create the object.
    /// </summary>
    [Guid("AEE62D61-A046-44E2-8C44-21F63C90AC39"), ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmAlnetoBD.KNmAlneto")]
    [ComVisible(true)]
    public class KNmAlneto : IKNmAlneto, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Client channel for the session-required WCF contract; null until Set_Appserver runs, so
        /// a forwarding call made before that fails on a null reference and surfaces as a
        /// COMException from the general catch.
        /// </summary>
        ServiceReference.IKNmAlnetoWCF com;
        /// <summary>
        /// Appended after the exception type name, directly or after two spaces, when a timeout or
        /// connection failure is reported rather than retried; it tells the user the inactivity
        /// time was exceeded and to log in again.
        /// </summary>
        String InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer; it holds the last
        /// value passed, even when that login failed.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Receive the replayed login's output and error text; g_Txterror becomes the COMException
        /// message when the relogin returns 1.
        /// </summary>
        Object g_data_out;
        String g_Txterror;
        /// <summary>
        /// Last endpoint arguments given to Set_Appserver, kept so InicializaServer can rebuild the
        /// same channel.
        /// </summary>
        String g_valueA;
        String g_valueB;

        /// <summary>
        /// Rebuilds the channel from the saved Set_Appserver arguments and replays the saved login;
        /// callers repeat their operation only if this returns. ProgramLogin never calls back into
        /// this method, so a failed relogin cannot recurse.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
            return;
        }


        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor; no
        /// channel exists until Set_Appserver is called.
        /// </summary>
        public KNmAlneto()
        {
        }
        #region IKNmAlneto Members

        public void Set_Appserver( String valueA, String valueB )
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Aborts the previous channel before replacing it. Re-calling this method through
            // InicializaServer relies on the contract's required session, which the new channel
            // starts empty until the login is replayed.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The new channel stays in use until the next Set_Appserver aborts it or Dispose
            // closes it.
            com = (new ServiceWrapper<ServiceReference.IKNmAlnetoWCF>( valueA, valueB )).Channel;
        }

        #endregion

        #region IAppServer Members

        /// <summary>
        /// Sends a Midas delta to the service; on a connection failure or timeout it reconnects
        /// through InicializaServer and sends the same delta once more.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object X = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as VT_NULL rather
                // than an empty variant.
                if (X == null)
                    return (DBNull.Value);
                else
                    return (X);
            }
            catch ( FaultException ex )
            {
                // FaultException derives from CommunicationException, so it must be caught first;
                // service-side faults are reported without reconnecting.
                throw new COMException( ex.Message );
            }
            catch (CommunicationException)
            {
                // The retry runs outside any try block, so a failure of the relogin or of the
                // repeated call propagates with its original exception type.
                InicializaServer();
                object X = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (X == null)
                    return (DBNull.Value);
                else
                    return (X);
            }
            catch ( TimeoutException )
            {
                InicializaServer();
                object X = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (X == null)
                    return (DBNull.Value);
                else
                    return (X);
            }

            catch (Exception ex)
            {
                // Other errors carry the exception's full type name followed directly by its
                // message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches records through the service after normalizing the COM arguments: a null
        /// CommandText becomes an empty string and Params is always sent as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null )
                CommandText = "";
            // A DBNull Params becomes an empty string, which the branch below wraps, so the
            // service receives a one-element array holding an empty string.
            if ( Params is DBNull)
            { 
                Params = "";
            }

            Object [] X;

            // An object[] is passed as is; any other value is wrapped, so Params = 5 is sent as
            // {5}.
            if ((Params is Object[]) && !( Params is DBNull ))
            {
                X = (Object[])Params;
            }
            else
            {
                X = new Object[1];
                X[ 0 ] = Params;
            }
            try
            {
                object Y = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref X, ref OwnerData);
                // Params is reset to an empty string on return, so the caller never sees the
                // values the service writes back into X.
                Params = "";
                return (Y);
            }
            catch ( FaultException ex )
            {
                throw new COMException( ex.Message );
            }
            catch (CommunicationException)
            {
                // The repeated call reuses the normalized X and CommandText on the rebuilt
                // channel.
                InicializaServer();
                object Y = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref X, ref OwnerData);
                Params = "";

                return (Y);
            }
            catch ( TimeoutException )
            {
                InicializaServer();
                object Y = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref X, ref OwnerData);
                Params = "";
                return (Y);
            }

            catch (Exception ex)
            {
                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Any non-DBNull Data must already be an object[]: the cast runs before the try block, so
        /// another type throws InvalidCastException straight to the caller.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object [] X;

            if ( !( Data is DBNull ) )
            {				
                X = (Object[])Data;
            }
            else
            {
                X = new Object[ 1 ];
                X[ 0 ] = "";
            }
        
            try
            {
                return com.AS_DataRequest(ProviderName, X);
            }
            catch ( FaultException ex )
            {
                throw new COMException( ex.Message );
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, X);
            }
            catch ( TimeoutException ex )
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried but
                // reported with the inactivity message.
                throw new COMException( ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's provider names, retrying once after a reconnect on a connection
        /// failure and reporting a timeout as inactivity.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return (com.AS_GetProviderNames());
            }
            catch ( FaultException ex )
            {
                throw new COMException( ex.Message );
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return (com.AS_GetProviderNames());
            }
            catch ( TimeoutException ex )
            {
                throw new COMException( ex.GetType().FullName + InactivityMessage);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error policy as AS_GetProviderNames; OwnerData is passed by reference on both
        /// attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return (com.AS_GetParams(ProviderName, ref OwnerData));
            }
            catch ( FaultException ex )
            {
                throw new COMException( ex.Message );
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return (com.AS_GetParams(ProviderName, ref OwnerData));
            }

            catch ( TimeoutException ex )
            {
                throw new COMException( ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error policy as AS_GetProviderNames, with Row and RequestType sent unchanged on
        /// both attempts.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return (com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData));
            }
            catch ( FaultException ex )
            {
                throw new COMException( ex.Message );
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return (com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData));
            }

            catch ( TimeoutException ex )
            {
                throw new COMException( ex.GetType().FullName + InactivityMessage);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer calls, this one never reconnects: a connection failure
        /// becomes a COMException carrying only its message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch ( FaultException ex )
            {
                throw new COMException( ex.Message );
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }

            catch ( TimeoutException ex )
            {
                throw new COMException( ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted channel is aborted instead of closed, because Close on a faulted WCF channel
        /// throws; a channel in any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }

                ((IClientChannel)com).Close();
            }
        }

        #endregion

        #region IKNmAlneto Members



        /// <summary>
        /// Saves its input before calling the service, so InicializaServer can replay it later even
        /// if this attempt fails; the service's return code is passed back unchanged.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] das;
                // p_data_in must be an object[]; any other type fails the cast and is reported as
                // a COMException carrying only the exception message.
                int ret = com.ProgramLogin((Object[])p_data_in, out das, out p_txtError);
                p_data_out = das;
                return ret; 
            }
            catch ( FaultException ex )
            {
                throw new COMException( ex.Message );
            }
            catch (CommunicationException ex)
            {
                // Connection failures during login return the failure code 1 with the message in
                // p_txtError and p_data_out set to the integer 0 instead of an array, so a relogin
                // by InicializaServer that hits this path throws.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }

            catch (TimeoutException ex)
            {
                // Timeouts take the same path as connection failures.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes a one-element array holding an empty string; other input must be an
        /// object[], cast before the try block. No error here triggers a reconnect.
        /// </summary>
        public int Generic(object pDataIN, out Object pDataOUT)
        {
            Object[] X;
            if (pDataIN is DBNull)
            {
                X = new Object[1];
                X[0] = "";
            }
            else
            {
                X = (Object[])pDataIN;
            }
            try
            {
                Object[] das;
                int ret = com.Generic(X, out das);
                pDataOUT = das;
                return ret;
            }
            catch ( FaultException ex )
            {
                throw new COMException( ex.Message );
            }
            catch (CommunicationException ex)
            {
                // Connection failures are not retried; like timeouts they are reported with the
                // inactivity message.
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch ( TimeoutException ex )
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time; each failure becomes a COMException with type name
        /// and text separated by two spaces, and none reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch ( FaultException ex )
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the program code to the service; errors are mapped as in BuscarFechaServidor and
        /// never retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch ( FaultException ex )
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]; the cast is inside the try block, so a wrong type
        /// becomes a COMException that includes the type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object [] das;
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out das);
                pDataOUT = das;
            }
            catch ( FaultException ex )
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Returns the service's integer result for the array input, using the same non-retrying
        /// error mapping.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT( (Object[])pDataIN );
            }
            catch ( FaultException ex )
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the array input to the service with no result; a wrong input type or any failure
        /// surfaces as a COMException, without reconnecting.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch ( FaultException ex )
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's code, output array and error text; on a connection failure or
        /// timeout it reconnects and repeats the call once with the same input.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                Object[] das;
                int ret = com.EjecutarSQL((Object[])pDataIN, out das, out pStError);
                pDataOUT = das;
                return ret;
            }
            catch ( FaultException ex )
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // As in AS_ApplyUpdates, the repeated call sits outside the try block, so its
                // failure propagates with its original exception type.
                InicializaServer();
                Object[] das1;
                int ret1 = com.EjecutarSQL((Object[])pDataIN, out das1, out pStError);
                pDataOUT = das1;
                return ret1;
            }

            catch (TimeoutException)
            {
                InicializaServer();
                Object[] das1;
                int ret1 = com.EjecutarSQL((Object[])pDataIN, out das1, out pStError);
                pDataOUT = das1;
                return ret1;
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }	
        }
        #endregion
    }


}
