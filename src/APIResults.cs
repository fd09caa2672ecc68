using System;

/// <summary>
/// Answer of a login with a Facebook token: the app token (id) and the user
/// </summary>
[Serializable]
public class APITokenResult
{
    public string id;
    public string userId;
}

/// <summary>
/// Answer of a login with email and password: the app token (id) and the user
/// </summary>
[Serializable]
public class EmailLoginResult
{
    public string id;
    public string userId;
}

public class RegistrationResult
{
    public bool imageUploaded;

    public RegistrationResult(bool imageUploaded)
    {
        this.imageUploaded = imageUploaded;
    }
}

/// <summary>
/// Where to upload a profile picture (signedUrl) and the path to give the account afterwards
/// </summary>
[Serializable]
public class PictureUpdateUrlResponse
{
    public string signedUrl;
    public string path;
}

[Serializable]
public class UserData
{
    public string id;
    public string name;
    public string email;
    public string imageUrl;
    public int coins;
}

[Serializable]
public class PurchaseData
{
    public string id;
    public int kitId;
}
