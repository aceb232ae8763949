using System.Collections.Generic;

/// <summary>
/// List of Server Errors received.
/// </summary>
public class ErrorsData
{
    private List<Error> errors;

    /// <summary>
    /// Gets the errors.
    /// </summary>
    /// <value>
    /// The errors.
    /// </value>
    public List<Error> Errors
    {
        get { return errors; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorsData"/> class.
    /// </summary>
    public ErrorsData()
    {
        errors = new List<Error>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorsData"/> class with a List of error Dictionary as content.
    /// </summary>
    /// <param name="er">Erreur.</param>
    public ErrorsData(List<object> er)
    {
        errors = new List<Error>();
        foreach (object o in er)
        {
            // Each item is wrapped in Data; an item that is not a dictionary gives an Error with
            // ID 0, code 0 and a null message.
            errors.Add(new Error(new Data(o)));
        }
    }

    /// <summary>
    /// Adds the error.
    /// </summary>
    /// <param name="e">The error.</param>
    public void AddError(Error e)
    {
        errors.Add(e);
    }

    /// <summary>
    /// Determines whether the server data contains error or not.
    /// </summary>
    /// <returns><c>true</c> if this instance has error; otherwise, <c>false</c>.</returns>
    public bool HasErrors()
    {
        // An empty list counts as no errors.
        return errors != null && errors.Count > 0;
    }

    /// <summary>
    /// Gets the errors.
    /// </summary>
    /// <returns>Returns the list of errors.</returns>
    public List<Error> GetErrors()
    {
        return errors;
    }
}
