/*
 * Declares the exception types of the wyDay.TurboActivate namespace as one hierarchy, so a caller
 * can catch one specific condition or catch TurboActivateException for all of them. Most classes
 * have no members and get only the implicit parameterless constructor, so their Message is the
 * default text from System.Exception. Only TurboActivateException and InternetException accept a
 * message. InternetTimeoutException and InternetTLSException derive from InternetException, so a
 * catch of InternetException also handles them.
 */
using System;

namespace wyDay.TurboActivate
{
	public class COMException : TurboActivateException { }

	public class AccountCanceledException : TurboActivateException { }
    
	public class PkeyRevokedException : TurboActivateException { }

	public class PkeyMaxUsedException : TurboActivateException { }

	/// <summary>
	/// Constructors are not inherited in C#, so the two subclasses below can only be created
	/// without a message even though this class accepts one.
	/// </summary>
	public class InternetException : TurboActivateException { public InternetException() { } public InternetException(string message): base(message) { } }

	public class InternetTimeoutException : InternetException { }

	public class InternetTLSException : InternetException { }

	public class InvalidProductKeyException : TurboActivateException { }

	public class NotActivatedException : TurboActivateException { }

	public class ProductDetailsException : TurboActivateException { }

	public class InvalidHandleException : TurboActivateException { }

	public class TrialDateCorruptedException : TurboActivateException { }

	public class TrialExtUsedException : TurboActivateException { }

	public class TrialExtExpiredException : TurboActivateException { }

	public class DateTimeException : TurboActivateException { }

	public class PermissionException : TurboActivateException { }

	public class InvalidFlagsException : TurboActivateException { }

	public class VirtualMachineException : TurboActivateException { }

	public class ExtraDataTooLongException : TurboActivateException { }

	public class InvalidArgsException : TurboActivateException { }

	public class TurboFloatKeyException : TurboActivateException { }

	public class NoMoreDeactivationsException : TurboActivateException { }

	public class EnableNetworkAdaptersException : TurboActivateException { }

	public class AlreadyActivatedException : TurboActivateException { }

	public class AlreadyVerifiedTrialException : TurboActivateException { }

	public class TrialExpiredException : TurboActivateException { }

	public class NoMoreTrialsAllowedException : TurboActivateException { }

	public class MustSpecifyTrialTypeException : TurboActivateException { }

	public class BrokenWMIException : TurboActivateException { }

	public class MustUseTrialException : TurboActivateException { }

	/// <summary>
	/// Declaring the base after its subclasses is fine, since the order of type declarations within
	/// a namespace does not matter in C#.
	/// </summary>
	public class TurboActivateException: Exception { public TurboActivateException() { } public TurboActivateException(string message) : base(message) { } } // Exception class that all other exceptions in this file inherit from

}
