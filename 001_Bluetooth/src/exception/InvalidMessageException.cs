/*
 * Defines the errors for failed device messages: a base exception that carries the request's
 * message code and version and a Recoverable flag, plus one subclass per error kind that fixes the
 * readable prefix. From maps a numeric ErrorCode to the matching subclass and decides whether it
 * is recoverable, so callers can branch on the exception type or on Recoverable. Messages are
 * built as prefix, colon, details; for example BusyException with details "queue full" reads
 * "Device busy: queue full".
 */
using System;
using Bluetooth.utils;
using InvalidOperationException = System.InvalidOperationException;

namespace Bluetooth.exception
{
	public class InvalidMessageException : BleException, dataModel.IBleData
	{
		/// <summary>
		/// Values run 0 to 8 implicitly (RESOURCE_NOT_FOUND is 8), then take the explicit values 9,
		/// 16 and 17; a member inserted after RESOURCE_NOT_FOUND without a value would also be 9
		/// and duplicate INVALID_SIGNATURE.
		/// </summary>
		public enum ErrorCode
		{
			GENERAL = 0,
			UNSUPPORTED_MESSAGE_CODE,
			UNSUPPORTED_MESSAGE_VER,
			INTERNAL_FAILURE,
			ILLEGAL_INPUT,
			CORRUPTED_MESSAGE,
			BUSY,
			TIMEOUT,
			RESOURCE_NOT_FOUND,

			INVALID_SIGNATURE = 9,

			INVALID_HASH_TYPE = 16,
			UNAUTHORIZED = 17
		}

		public int MessageCode { get; }

		public int MessageVersion { get; }
		
		/// <summary>
		/// True when the same request may be retried; From sets it for version, corruption,
		/// timeout, busy and hash-type errors and leaves it false for the other kinds.
		/// </summary>
		public bool Recoverable { get; }

		/// <summary>
		/// Uses "Generic error" as the prefix, so empty details give "Generic error: ".
		/// </summary>
		public InvalidMessageException(int messageCode, int messageVersion, string details = "", bool recoverable = false) : this(messageCode, messageVersion, "Generic error", details, recoverable)
		{
		}
		
		/// <summary>
		/// The colon separator is always appended, even when details is empty.
		/// </summary>
		public InvalidMessageException(int messageCode, int messageVersion, string msg, string details = "", bool recoverable = false) : base(msg + ": " + details)
		{
			MessageCode = messageCode;
			MessageVersion = messageVersion;
			
			Recoverable = recoverable;
		}
		
		/// <summary>
		/// Keeps msg unchanged and records e as the inner exception; no details are appended.
		/// </summary>
		public InvalidMessageException(int messageCode, int messageVersion, string msg, Exception e, bool recoverable = false) : base(msg, e)
		{
			MessageCode = messageCode;
			MessageVersion = messageVersion;
			
			Recoverable = recoverable;
		}

		/// <summary>
		/// GENERAL and any code not listed, including undefined numbers cast to ErrorCode, fall
		/// back to a plain InvalidMessageException with the generic prefix. A null details becomes
		/// an empty string first, so the message concatenation gets a string.
		/// </summary>
		public static InvalidMessageException From(ErrorCode code, int messageCode, int messageVersion, string details = "", params object[] data)
		{
			if (details == null) details = "";
			// For INVALID_SIGNATURE and INVALID_HASH_TYPE, data[0] must be a boxed int holding the
			// expected type; an empty data array throws IndexOutOfRangeException and any other
			// boxed type throws InvalidCastException.
			return code switch
			{
				ErrorCode.UNSUPPORTED_MESSAGE_CODE => new UnsupportedMessageCode(messageCode, messageVersion, details),
				ErrorCode.UNSUPPORTED_MESSAGE_VER => new UnsupportedMessageVersion(messageCode, messageVersion, details, true),
				ErrorCode.INTERNAL_FAILURE => new InternalFailureException(messageCode, messageVersion, details),
				ErrorCode.ILLEGAL_INPUT => new IllegalnputException(messageCode, messageVersion, details),
				ErrorCode.CORRUPTED_MESSAGE => new CorruptedMessageException(messageCode, messageVersion, details, true),
				ErrorCode.TIMEOUT => new MessageTimeoutException(messageCode, messageVersion, details, true),
				ErrorCode.BUSY => new BusyException(messageCode, messageVersion, details, true),
				ErrorCode.RESOURCE_NOT_FOUND => new ResourceNotFound(messageCode, messageVersion, details),
				ErrorCode.INVALID_SIGNATURE => new InvalidSignature(messageCode, messageVersion, ((int) data[0]).ToEnum<HashUtils.SignatureType>(), details),
				ErrorCode.INVALID_HASH_TYPE => new InvalidHashType(messageCode, messageVersion, ((int) data[0]).ToEnum<HashUtils.HashType>(), details, true),
				ErrorCode.UNAUTHORIZED => new Unauthorized(messageCode, messageVersion, details),
				_ => new InvalidMessageException(messageCode, messageVersion, details, false)
			};
		}
	}

	public class CorruptedMessageException : InvalidMessageException
	{
		public CorruptedMessageException(int messageCode, int messageVersion, string details = "", bool recoverable = false) : base(messageCode, messageVersion, "Corrupted Message", details, recoverable)
		{
		}
	}

	public class BusyException : InvalidMessageException
	{
		public BusyException(int messageCode, int messageVersion, string details = "", bool recoverable = false) : base(messageCode, messageVersion, "Device busy", details, recoverable)
		{
		}
	}

	public class IllegalnputException : InvalidMessageException
	{
		public IllegalnputException(int messageCode, int messageVersion, string details = "") : base(messageCode, messageVersion, "Illegal input received", details, false)
		{
		}
	}
	
	public class InternalFailureException : InvalidMessageException
	{
		public InternalFailureException(int messageCode, int messageVersion, string details = "") : base(messageCode, messageVersion, "Device Internal Error", details, false)
		{
		}
	}

	public class InvalidSignature : InvalidMessageException
	{
		/// <summary>
		/// The signature type the device expects, taken from From's data[0].
		/// </summary>
		public HashUtils.SignatureType Expected { get; }

		public InvalidSignature(int messageCode, int messageVersion, HashUtils.SignatureType expected, string details = "") : base(messageCode, messageVersion, $"Invalid signature type, {expected} expected", details){
			Expected = expected;
		}
	}
	
	public class InvalidHashType : InvalidMessageException
	{
		/// <summary>
		/// The hash type the device expects, taken from From's data[0].
		/// </summary>
		public HashUtils.HashType Expected { get; }

		public InvalidHashType(int messageCode, int messageVersion, HashUtils.HashType expected, string details = "", bool recoverable = false) : base(messageCode, messageVersion, $"Invalid signature type, {expected} expected", details, recoverable){
			Expected = expected;
		}
	}

	public class MessageTimeoutException : InvalidMessageException
	{
		public MessageTimeoutException(int messageCode, int messageVersion, string details = "", bool recoverable = false) : base(messageCode, messageVersion, "Timeout", details, recoverable)
		{
		}
	}
	
	public class UnsupportedMessageCode : InvalidMessageException
	{
		public UnsupportedMessageCode(int messageCode, int messageVersion, string details = "") : base(messageCode, messageVersion, "Unsupported message code", details, false)
		{
		}
	}

	public class UnsupportedMessageVersion : InvalidMessageException
	{
		public UnsupportedMessageVersion(int messageCode, int messageVersion, string details = "", bool recoverable = false) : base(messageCode, messageVersion, "Unsupported message version", details, recoverable)
		{
		}
	}

	public class Unauthorized : InvalidMessageException
	{
		public Unauthorized(int messageCode, int messageVersion, string details = "") : base(messageCode, messageVersion, "Unauthorized", details, false)
		{
		}
	}

	public class ResourceNotFound : InvalidMessageException
	{
		/// <summary>
		/// Omits the recoverable argument, so the flag keeps its default of false.
		/// </summary>
		public ResourceNotFound(int messageCode, int messageVersion, string details = "") : base(messageCode, messageVersion, "Unable to find the specified resource", details)
		{
		}
	}
}
