/*
 * Declares the model error kind and the delegates for model errors and language changes.
 */
using System;
using System.Globalization;

namespace RemoteService.Model
{
    public enum ModelError
    {
        XmlRpcCommunicationError
    }
}

namespace RemoteService.Model.Status
{
    public delegate void ModelErrorHandler(ModelError type, Exception e);

    public delegate void ChangeLanguageHandler(CultureInfo newCulture);
}
