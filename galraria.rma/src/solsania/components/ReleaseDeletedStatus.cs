using galraria.rma;

namespace solsania.components {
    /// <summary>
    /// Tells controller - should the item be included in any
    /// list?
    /// </summary>
    public enum ReleaseDeletedStatus { deleted, visible };
}
