/*
 * Exception type with no message or data of its own.
 */
using System;

public class ModelVersionException : Exception {

	public ModelVersionException () {
				
	}
	
}
