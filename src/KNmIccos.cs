/*
 * Exposes a WCF service to COM clients as a session object. Each public method converts COM
 * variants (DBNull, a single value or object[]) into the arrays the service contract takes,
 * forwards the call on the channel held in com, and turns most failures into a COMException with
 * readable text. Set_Appserver must run first to build the channel, and ProgramLogin next, since
 * it records the login data that InicializaServer replays. When the channel drops, several methods
 * rebuild it and log in again with that stored data. Most of them then retry the call once, while
 * AS_ApplyUpdates and EjecutarSQL report the inactivity text instead. Dispose closes or aborts the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Midas;

namespace KNmIccosBD
{
    /// <summary>
    /// AutoDual publishes a class interface with both vtable and dispatch entries, and the ProgId
    /// lets late-bound clients create the object by name. The Guid values fix the COM identity, so
    /// changing them breaks clients registered against them.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("ECA4BDCF-C9AE-4DA3-B62E-0F8649E333D8"),
    ProgId("KNmIccosBD.KNmIccos")]
    [ComVisible(true)]
    public class KNmIccos : IKNmIccos, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service. It is null until Set_Appserver runs, every service call goes
        /// through it, and each re-login replaces it.
        /// </summary>
        private ServiceReference.IKNmIccosWCF com;
        /// <summary>
        /// g_data_in keeps the last ProgramLogin input so InicializaServer can replay it.
        /// g_data_out only receives the replayed login's output and is not read anywhere in this
        /// class.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// These are the host and port from the last Set_Appserver call, kept so a re-login can
        /// rebuild the channel.
        /// </summary>
        private string g_host, g_port;
        /// <summary>
        /// Appended to the exception type name when a dropped or timed-out channel is reported. In
        /// the AS_ methods the two are joined directly, as in "System.TimeoutException" + Message;
        /// in the IKNmIccos methods two spaces separate them.
        /// </summary>
        private string Message="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Does no setup. Until Set_Appserver builds the channel, com is null, so a service call
        /// fails with NullReferenceException, which the generic catch turns into a COMException.
        /// </summary>
        public KNmIccos()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then logs in again with the stored
        /// input. It relies on Set_Appserver and ProgramLogin having run before.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Only a service result of 1 counts as failure here. ProgramLogin returns 0 when the
            // connection drops or times out, so a re-login that fails that way does not throw at
            // this point.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        #region IAppServer Interface Members

        /// <summary>
        /// The catch order matters because FaultException derives from CommunicationException. A
        /// fault reported by the service must be caught first, or it would trigger a re-login and hide
        /// the service's text.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a null variant
                // rather than an empty reference.
                return res == null ? DBNull.Value : res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // The server may have applied the delta before the connection dropped, so it is not
                // sent again: the session is restored and the caller gets the inactivity text.
                InicializaServer();
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string instead of a null CommandText. A DBNull Params
            // is likewise turned into an empty string before it is wrapped.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] vParams;
            // The contract takes object[], so a single value is wrapped. For example, a DBNull
            // Params ends up as [""] and a scalar 5 as [5], while an object[] is passed unchanged.
            if (Params is object[])
                vParams = (object[])Params;
            else
            {
                vParams = new object[1];
                vParams[0] = Params;
            }
            try
            {
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                // Params is reset after the call, so the caller never sees the array the service
                // sent back through vParams.
                Params = "";
                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Retries once on the new session with the same vParams. An exception from the
                // re-login or the retry leaves the method unwrapped, because the later catch
                // clauses cover only the try block.
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException)
            {
                // Here a timeout is handled like a dropped channel, whereas AS_DataRequest and the
                // other retrying calls report a timeout without logging in again.
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vData;
            // Any value other than DBNull must already be an object[]. The cast sits before the
            // try, so an InvalidCastException here reaches the caller without being wrapped in a
            // COMException.
            if (!(Data is DBNull))
                vData = (object[])Data;
            else
            {
                vData = new object[1];
                vData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // One re-login and one retry. A second CommunicationException from the retry
                // propagates as it is.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (TimeoutException tex)
            {
                // A timeout causes no re-login, unlike a dropped channel; the caller only gets the
                // inactivity text.
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // The same row, request type and OwnerData are sent again on the new session.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // AS_Execute neither logs in again nor uses the inactivity text: a dropped channel
                // is reported with the exception's own message.
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The values are stored before the channel is built, so a later re-login can use the same
        /// endpoint. The call aborts and replaces the current channel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_host = valueA;
            this.g_port = valueB;
            // The wrapper builds the channel from the two values. The new channel is taken from it
            // only after the old one has been dropped.
            KactusDiscovery.ServiceWrapper<ServiceReference.IKNmIccosWCF> com_Wrap = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmIccosWCF>(valueA, valueB);
            // Abort is used rather than Close because Close throws on a faulted channel, while
            // Abort ends a channel in any state without waiting.
            if (this.com != null)
                ((IClientChannel)(this.com)).Abort();
            this.com = com_Wrap.Channel;
        }

        #endregion

        #region IKNmIccos Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failed login leaves this input
                // for InicializaServer to replay.
                g_data_in = p_data_in;
                object[] vDataIn = (object[])p_data_in;
                object[] vDataOut;
                int res = com.ProgramLogin(vDataIn, out vDataOut, out p_txtError);
                p_data_out = vDataOut;
                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // Connection and timeout failures are reported through the out values rather than
                // thrown. The result is 0, p_data_out is the boxed integer 0, and the exception
                // text goes in p_txtError.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Other failures, such as a p_data_in that is not an object[], become a
                // COMException with the bare message, without the type name the other methods add.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vDataIN;
            // A DBNull input becomes [""]. Any other value must be an object[], and because the
            // cast is outside the try, an InvalidCastException passes through unwrapped.
            if (pDataIN is DBNull)
            {
                vDataIN = new object[1];
                vDataIN[0] = "";
            }
            else
                vDataIN = (object[])pDataIN;

            try
            {
                object[] vDataOUT;
                int res = com.Generic(vDataIN, out vDataOUT);
                pDataOUT = vDataOUT;
                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // Generic does not log in again: a dropped channel or a timeout is only reported,
                // with the inactivity text.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // This method and the four after it report a dropped channel without a re-login.
                // The same channel stays in com until another method's re-login or a Set_Appserver
                // call replaces it.
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
                                              out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a wrong input type becomes a COMException that
                // starts with System.InvalidCastException.
                object[] vArrPrograma = (object[])pArrPrograma;
                object[] vDataOUT;
                com.BuscarPathProgramaArreglo(vArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vDataOUT);
                pDataOUT = vDataOUT;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] vDataIN = (object[])pDataIN;
                return com.GenerarRMT(vDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vDataIN = (object[])pDataIN;
                com.AsignaEmpresa(vDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A communication error or timeout triggers one re-login, and the caller gets the inactivity
        /// text. The SQL call is not repeated, as the statement may have run before the failure.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] vDataIN = (object[])pDataIN;
                object[] vDataOut;
                int res = com.EjecutarSQL(vDataIN, out vDataOut, out pStError);
                pDataOUT = vDataOut;
                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (this.com != null)
            {
                // A faulted channel is aborted because Close would throw on it; otherwise Close
                // shuts the session down in order. Nothing happens if Set_Appserver was never
                // called.
                if (((IClientChannel)(this.com)).State ==
                    CommunicationState.Faulted)
                {
                    ((IClientChannel)(this.com)).Abort();
                }
                else
                {
                    ((IClientChannel)(this.com)).Close();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// COM interface for the login and utility calls, while the provider calls come through
    /// IAppServer. Its Guid is the interface identity that COM clients bind to.
    /// </summary>
    [Guid("751FBEA1-2D8B-4147-ADB0-A9865CD0DF8B")]
    [ComVisible(true)]
    public interface IKNmIccos
    {
        /// <summary>
        /// Must be the first call on a new object, since it creates the channel that every other
        /// member uses.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Should follow Set_Appserver. Its input is kept and replayed on every re-login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
