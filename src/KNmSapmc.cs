/*
 * Exposes a remote service to COM clients by forwarding each call, with its arguments reshaped
 * into object arrays, to a WCF channel whose contract requires a session. Set_Appserver builds the
 * channel from two values and keeps them, and ProgramLogin logs in and keeps its input;
 * InicializaServer replays both to rebuild the channel and log in again. Every method turns WCF
 * failures into COMException. Some retry once after reconnecting on a CommunicationException,
 * while others report it with the inactivity message. Callers are expected to call Set_Appserver,
 * then ProgramLogin, then the other operations, and Dispose at the end to close or abort the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmSapmcBD
{
    /// <summary>
    /// AutoDual makes the class's own public members visible to COM as a dual interface alongside
    /// IAppServerProxy, and the ProgID lets late-bound clients create it by name.
    /// </summary>
    [Guid("73FE889B-D32F-4F40-9EDC-657807ED5106")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmSapmcBD.KNmSapmc")]
    public class KNmSapmc : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs, so any forwarding call made before that fails
        /// inside its try and is reported as a COMException.
        /// </summary>
        private ServiceReference.IKNmSapmcWCF com;

        /// <summary>
        /// The login input as last passed to ProgramLogin, replayed by InicializaServer when the
        /// channel has to be rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Only receive the outputs of the replayed login; no method reads them back except for the
        /// error text thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two values last given to Set_Appserver, reused to build a fresh channel on
        /// reconnect.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Fixed user message saying the inactivity time was exceeded and asking to log in again,
        /// appended to the exception type name for communication and timeout failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region Public Methods

        /// <summary>
        /// Opens no connection; Set_Appserver must be called before any remote operation.
        /// </summary>
        public KNmSapmc()
        {

        }
        /// <summary>
        /// Rebuilds the channel and repeats the login with the stored values, so it depends on
        /// Set_Appserver and ProgramLogin having run earlier in this instance.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);

            // Only a result of 1 raises an error. A communication or timeout failure during this
            // login makes ProgramLogin return 0, so no exception is thrown here and the caller
            // goes on to its retry.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        /// <summary>
        /// Replaces the channel each time it is called, so every later call, including those after
        /// a reconnect, goes through the newest one.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            ServiceWrapper<ServiceReference.IKNmSapmcWCF> Wrapper = new ServiceWrapper<ServiceReference.IKNmSapmcWCF>(valueA, valueB);
            com = Wrapper.Channel;
        }
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;



            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value so the COM caller gets a database null
                // rather than an empty reference.
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the next one; the server's fault text is passed on without the type
                // name.
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {

                // Reconnects and retries exactly once. If the retry throws, that exception leaves
                // this method unwrapped, because the sibling catch clauses do not cover code
                // running inside a catch block.
                InicializaServer();

                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (TimeoutException e)
            {
                // The server may already have applied the delta, so a timeout is reported rather
                // than retried.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }


        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalizes missing inputs before sending. For example, Params = DBNull becomes
            // mParams = {""}, Params = 5 becomes {5}, and an existing object[] is passed through
            // as it is.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] mParams;
            if (Params is object[] && !(Params is DBNull))
            {
                mParams = (object[])Params;
            }
            else
            {
                mParams = new object[1];
                mParams[0] = Params;

            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                // The ref Params handed back to the caller is set to "" instead of the server's
                // updated mParams, on both the first attempt and the retries.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException e)
            {
                // Unlike the other AS_ methods, a timeout here reconnects and reads the records
                // again, in the same way as a communication failure.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref mParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }



        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] mData;
            // Data must be DBNull or an object[]. Any other value throws InvalidCastException at
            // the cast below, which runs outside the try, so it is not turned into a COMException.
            if (Data is DBNull)
            {
                mData = new object[1];
                mData[0] = "";
            }
            else
            {
                mData = (object[])Data;
            }
            try
            {


                return com.AS_DataRequest(ProviderName, mData);

            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, mData);

            }
            catch (TimeoutException e)
            {
                // Unlike AS_GetRecords, a timeout here is not retried and is reported with the
                // inactivity message.
                throw new COMException(e.GetType().FullName + Message);

            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);

            }

        }
        public object AS_GetProviderNames()
        {
            try
            {
                // Follows the same pattern as AS_GetParams and AS_RowRequest: faults pass through,
                // communication failures reconnect and retry once, and timeouts report the
                // inactivity message.
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                InicializaServer();

                return com.AS_GetProviderNames();

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);

            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);

            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);

            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);

            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {


            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);

            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);

            }


        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                // A communication failure is not retried here, and the message is passed on
                // without the type name.
                throw new COMException(e.Message);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);

            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);

            }
        }


        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so a later reconnect replays
                // it even if this login fails.
                g_data_in = p_data_in;

                object[] mdataIn = (object[])p_data_in;
                object[] mDataOut;
                int mprogramLogin = com.ProgramLogin(mdataIn, out mDataOut, out p_txtError);
                p_data_out = mDataOut;

                return mprogramLogin;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures do not throw. They return 0, with p_data_out
                // set to a boxed 0 and the error text in p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }

            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] mDataIn;
            // The same DBNull-to-{""} substitution as AS_DataRequest, and the cast also sits
            // outside the try.
            if (pDataIN is DBNull)
            {
                mDataIn = new object[1];
                mDataIn[0] = "";
            }
            else
            {
                mDataIn = (object[])pDataIN;
            }
            try
            {

                object[] mDataOut;
                int mGeneric = com.Generic(mDataIn, out mDataOut);
                pDataOUT = mDataOut;
                return mGeneric;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect is attempted; both communication and timeout failures report the
                // type name joined directly to the inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, the type name and the text are joined with two spaces, whereas the
                // earlier methods join them with no separator.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so an input that is not an object[] reaches the
                // general catch and becomes a COMException.
                object[] mArrPrograma = (object[])pArrPrograma;

                object[] mDataOut;
                com.BuscarPathProgramaArreglo(mArrPrograma, pStParams, pStTipUsua, pStCodUsua, out mDataOut);
                pDataOUT = mDataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] mDatain = (object[])pDataIN;
                return com.GenerarRMT(mDatain);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] mDataIn = (object[])pDataIN;
                com.AsignaEmpresa(mDataIn);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // The channel from ServiceWrapper is a WCF client channel. When it is faulted it
                // must be aborted, because Close on a faulted channel throws.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {

                    channel.Abort();

                }
                else
                {
                    channel.Close();
                }
            }
        }
        #endregion

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {


            object[] mDataIn;
            object[] mDataOut;
            int mresultado;
            try
            {
                // An input that is not an object[] fails this cast and is reported through the
                // general catch.
                mDataIn = (object[])pDataIN;
                mresultado = com.EjecutarSQL(mDataIn, out mDataOut, out pStError);
                pDataOUT = mDataOut;
                return mresultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);

            }
            catch (CommunicationException e)
            {

                InicializaServer();

                // The cast is repeated because mDataIn is not definitely assigned from the try
                // block inside a catch, and the statement is sent once more after reconnecting.
                mDataIn = (object[])pDataIN;
                mresultado = com.EjecutarSQL(mDataIn, out mDataOut, out pStError);
                pDataOUT = mDataOut;
                return mresultado;

            }
            catch (TimeoutException e)
            {
                // The server may already have run the statement, so a timeout is reported rather
                // than retried.
                throw new COMException(e.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }



    }
}
