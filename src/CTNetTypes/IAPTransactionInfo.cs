/*
 * Holds the details of one in-app purchase in fourteen fields and converts them to and from an
 * HLNetObjectMap. serialize writes each field under a fixed key, and deserialize reads the fields
 * back under the same keys in the same order. Both stop and return false at the first field the
 * map rejects. toObject and fromObject wrap these calls: each builds a fresh map or instance and
 * returns null when a step fails, instead of a partly filled result. The properties are plain
 * get/set wrappers with no checks.
 */
namespace CTNetTypes {
public class IAPTransactionInfo : HLNetSerializableObject {
/// <summary>
/// Every string starts as null and the timestamp as 0, so any field that is never set reaches
/// serialize as null or 0.
/// </summary>
public IAPTransactionInfo() {
  m_iapPrice = null;
  m_iapCurrency = null;
  m_deviceId = null;
  m_device = null;
  m_purchaseTimestamp = 0;
  m_platform = null;
  m_transactionId = null;
  m_productId = null;
  m_receipt = null;
  m_signature = null;
  m_userData = null;
  m_clientVersion = null;
  m_locale = null;
  m_osVersion = null;
}
/// <summary>
/// The keys here must match the ones read in deserialize, or a round trip loses that field. The
/// method returns at the first field the map rejects, so the fields after it are never written.
/// </summary>
public bool serialize(HLNetObjectMapInterface objectMap) {
  if (!objectMap.serialize("iapPrice", m_iapPrice, false)) return false;
  if (!objectMap.serialize("iapCurrency", m_iapCurrency, false)) return false;
  if (!objectMap.serialize("deviceId", m_deviceId, false)) return false;
  if (!objectMap.serialize("device", m_device, false)) return false;
  if (!objectMap.serialize("purchaseTimestamp", m_purchaseTimestamp, false)) return false;
  if (!objectMap.serialize("platform", m_platform, false)) return false;
  if (!objectMap.serialize("transactionId", m_transactionId, false)) return false;
  if (!objectMap.serialize("productId", m_productId, false)) return false;
  if (!objectMap.serialize("receipt", m_receipt, false)) return false;
  if (!objectMap.serialize("signature", m_signature, false)) return false;
  if (!objectMap.serialize("userData", m_userData, false)) return false;
  if (!objectMap.serialize("clientVersion", m_clientVersion, false)) return false;
  if (!objectMap.serialize("locale", m_locale, false)) return false;
  if (!objectMap.serialize("osVersion", m_osVersion, false)) return false;
  return true;
}
/// <summary>
/// Returns null rather than the map when serialize fails part way, so a caller never receives a
/// half-written map.
/// </summary>
public HLNetObjectMap toObject() {
  HLNetObjectMap objectMap = new HLNetObjectMap();
  if (!this.serialize(objectMap)) return null;
  return objectMap;
}
/// <summary>
/// Because the method returns at the first failure, fields already read keep their new values and
/// the later fields are left untouched.
/// </summary>
public bool deserialize(HLNetObjectMapInterface objectMap) {
  if (!objectMap.deserialize("iapPrice", out m_iapPrice, false)) return false;
  if (!objectMap.deserialize("iapCurrency", out m_iapCurrency, false)) return false;
  if (!objectMap.deserialize("deviceId", out m_deviceId, false)) return false;
  if (!objectMap.deserialize("device", out m_device, false)) return false;
  if (!objectMap.deserialize("purchaseTimestamp", out m_purchaseTimestamp, false)) return false;
  if (!objectMap.deserialize("platform", out m_platform, false)) return false;
  if (!objectMap.deserialize("transactionId", out m_transactionId, false)) return false;
  if (!objectMap.deserialize("productId", out m_productId, false)) return false;
  if (!objectMap.deserialize("receipt", out m_receipt, false)) return false;
  if (!objectMap.deserialize("signature", out m_signature, false)) return false;
  if (!objectMap.deserialize("userData", out m_userData, false)) return false;
  if (!objectMap.deserialize("clientVersion", out m_clientVersion, false)) return false;
  if (!objectMap.deserialize("locale", out m_locale, false)) return false;
  if (!objectMap.deserialize("osVersion", out m_osVersion, false)) return false;
  return true;
}
/// <summary>
/// Builds a default instance and then fills it, so a non-null result means every key was read
/// successfully.
/// </summary>
public static IAPTransactionInfo fromObject(HLNetObjectMapInterface objectMap) {
  IAPTransactionInfo object_ = new IAPTransactionInfo();
  if (!object_.deserialize(objectMap)) return null;
  return object_;
}
private string m_iapPrice;
public string IapPrice {
  get {
    return m_iapPrice;
  }
  set {
    m_iapPrice = value;
  }
}
private string m_iapCurrency;
public string IapCurrency {
  get {
    return m_iapCurrency;
  }
  set {
    m_iapCurrency = value;
  }
}
private string m_deviceId;
public string DeviceId {
  get {
    return m_deviceId;
  }
  set {
    m_deviceId = value;
  }
}
private string m_device;
public string Device {
  get {
    return m_device;
  }
  set {
    m_device = value;
  }
}
/// <summary>
/// The only non-string field, so it defaults to 0 rather than null.
/// </summary>
private long m_purchaseTimestamp;
public long PurchaseTimestamp {
  get {
    return m_purchaseTimestamp;
  }
  set {
    m_purchaseTimestamp = value;
  }
}
private string m_platform;
public string Platform {
  get {
    return m_platform;
  }
  set {
    m_platform = value;
  }
}
private string m_transactionId;
public string TransactionId {
  get {
    return m_transactionId;
  }
  set {
    m_transactionId = value;
  }
}
private string m_productId;
public string ProductId {
  get {
    return m_productId;
  }
  set {
    m_productId = value;
  }
}
private string m_receipt;
public string Receipt {
  get {
    return m_receipt;
  }
  set {
    m_receipt = value;
  }
}
private string m_signature;
public string Signature {
  get {
    return m_signature;
  }
  set {
    m_signature = value;
  }
}
private string m_userData;
public string UserData {
  get {
    return m_userData;
  }
  set {
    m_userData = value;
  }
}
private string m_clientVersion;
public string ClientVersion {
  get {
    return m_clientVersion;
  }
  set {
    m_clientVersion = value;
  }
}
private string m_locale;
public string Locale {
  get {
    return m_locale;
  }
  set {
    m_locale = value;
  }
}
private string m_osVersion;
public string OsVersion {
  get {
    return m_osVersion;
  }
  set {
    m_osVersion = value;
  }
}
}
}
