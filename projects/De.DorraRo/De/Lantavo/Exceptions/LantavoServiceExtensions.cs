/*
 * Converts exceptions into typed WCF faults and fault messages. Each public ToFaultException
 * overload checks its argument and passes a detail constructor to one generic helper. That helper
 * wraps the detail in FaultException<TDetail> with the exception's Message as the reason.
 * ToFaultMessage then turns such a fault into a Message for a given MessageVersion, which is how
 * LantavoServerErrorHandler.ProvideFault builds its reply.
 */
using System;

using De.DorraRo;
using De.DorraRo.Exceptions;

using System.ServiceModel;
using System.ServiceModel.Channels;

namespace De.Lantavo.Exceptions {
    /// <summary>
    /// Each overload picks a detail type by static type, so a caller holding only Exception always
    /// gets LantavoServiceFaultDetail.
    /// </summary>
    public static class LantavoServiceExtensions {
        /// <summary>
        /// Generic over the detail type, so the result of any ToFaultException overload can be
        /// passed in here.
        /// </summary>
        public static Message ToFaultMessage<TDetail>(this FaultException<TDetail> faultException, MessageVersion version) {
            if (faultException == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => faultException));
            }
            if (version == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => version));
            }
            MessageFault faultMessage = faultException.CreateMessageFault();
            // No action string is supplied for the created fault message.
            return Message.CreateMessage(version, faultMessage, null);
        }

        /// <summary>
        /// Chosen when the argument's static type is Exception or has no closer overload. For
        /// example, an InvalidOperationException gives a LantavoServiceFaultDetail.
        /// </summary>
        public static FaultException<LantavoServiceFaultDetail> ToFaultException(this Exception exception) {
            if (exception == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => exception));
            }
            // The lambda leaves building the detail to the helper, which checks both arguments for
            // null again.
            return ToFaultException(exception, ex => new LantavoServiceFaultDetail(ex));
        }

        public static FaultException<LantavoServiceConcurrentLogOnFaultDetail> ToFaultException(this LantavoConcurrentLogOnException exception) {
            if (exception == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => exception));
            }
            return ToFaultException(exception, ex => new LantavoServiceConcurrentLogOnFaultDetail(ex));
        }

        public static FaultException<LantavoServiceOperationFailedFaultDetail> ToFaultException(this LantavoOperationFailedException exception) {
            if (exception == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => exception));
            }
            return ToFaultException(exception, ex => new LantavoServiceOperationFailedFaultDetail(ex));
        }

        public static FaultException<LantavoServiceStorageFaultDetail> ToFaultException(this LantavoStorageException exception) {
            if (exception == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => exception));
            }
            return ToFaultException(exception, ex => new LantavoServiceStorageFaultDetail(ex));
        }

        /// <summary>
        /// Picked when the static type is ArgumentException. A variable typed ArgumentNullException
        /// binds to the more derived overload below instead.
        /// </summary>
        public static FaultException<LantavoServiceArgumentFaultDetail> ToFaultException(this ArgumentException exception) {
            if (exception == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => exception));
            }
            return ToFaultException(exception, ex => new LantavoServiceArgumentFaultDetail(ex));
        }

        public static FaultException<LantavoServiceArgumentNullFaultDetail> ToFaultException(this ArgumentNullException exception) {
            if (exception == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => exception));
            }
            return ToFaultException(exception, ex => new LantavoServiceArgumentNullFaultDetail(ex));
        }
                
        /// <summary>
        /// Shared by all typed overloads and private by default, so outside callers reach it only
        /// through them. TException keeps the exception's static type, so constructor receives it
        /// without a cast.
        /// </summary>
        static FaultException<TDetail> ToFaultException<TException, TDetail>(TException exception, Func<TException, TDetail> constructor)
            where TException : Exception {

            if (exception == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => exception));
            }
            if (constructor == null) {
                throw new ArgumentNullException(LantavoNewToolsPortable.GetMemberName(() => constructor));
            }
            // The reason text is exception.Message. For example, new ArgumentException("bad id")
            // yields a fault whose reason reads "bad id" and whose detail comes from constructor.
            return new FaultException<TDetail>(constructor(exception), exception.Message);
        }
    }
}
