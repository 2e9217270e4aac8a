/*
 * An exception for validation failures that records the Unity object at fault and can chain
 * another ValidationException, exposed typed through innerValidationException.
 */
using System;
using UnityEngine;

public class ValidationException:Exception
{
    public UnityEngine.Object sourceObject
    {
        get; private set;
    }

    public ValidationException innerValidationException
    {
        get
        {
            return this.InnerException as ValidationException;
        }
    }

	public ValidationException( string pMessage, UnityEngine.Object pSourceObject = null, ValidationException pInnerException = null ) : base( pMessage, pInnerException )
    {
        sourceObject = pSourceObject;
    }
}
