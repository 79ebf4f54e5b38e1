namespace CyriLia.Framework.Repository
{
    using System.Threading.Tasks;

    /// <summary>
    /// Define uma estrutura para realizacao de persistencia de um objeto
    /// </summary>
    public interface IModel : IModelBase
    {
        /// <summary>
        /// hash calculado apartir dos valores originais no momento da criação do modelo
        /// </summary>
        /// <value>The signature.</value>
        string Signature { get; set; }

        /// <summary>
        /// Ignora o mecanismo de carregamento automatico dos filhos no acesso de determinada propriedade
        /// </summary>
        /// <value><c>true</c> if ignore cache; otherwise, <c>false</c>.</value>
        bool IgnoreAutoChildrenLoad { get; set; }

        /// <summary>
        /// Merges the model.
        /// </summary>
        /// <returns>The model.</returns>
        /// <param name="model">Model.</param>
        Task MergeModel(IModel model, bool includeCollections = true, int mergeLevel = 0);

        /// <summary>
        /// Copy the specified model.
        /// </summary>
        /// <param name="model">Model.</param>
        void Copy(IModel model);

        /// <summary>
        /// Insert this instance.
        /// </summary>
        Task<bool> Insert();

        /// <summary>
        /// Insert the specified recursive.
        /// </summary>
        /// <param name="recursive">Indica que as ações de persistencia devem ser propagadas para os filhos</param>
        Task<bool> Insert(bool recursive);

        /// <summary>
        /// Adicione uma ação de insert a uma transacao
        /// </summary>
        /// <param name="inTransactionId">Id da transação.</param>
        bool Insert(int inTransactionId);

        /// <summary>
        /// Adicione uma ação de insert a uma transacao
        /// </summary>
        /// <param name="inTransactionId">Id da transação.</param>
        /// <param name="recursive">Indica que as ações de persistencia devem ser propagadas para os filhos</param>
        bool Insert(int inTransactionId, bool recursive);

        /// <summary>
        /// Persiste as mudanças de um model em seu repositório
        /// </summary>
        Task<bool> Update();

        /// <summary>
        /// Update the specified recursive.
        /// </summary>
        /// <param name="recursive">Indica que as ações de persistencia devem ser propagadas para os filhos</param>
        Task<bool> Update(bool recursive);

        /// <summary>
        /// Adicione uma ação de update a uma transacao
        /// </summary>
        /// <param name="inTransactionId">Id da transação.</param>
        bool Update(int inTransactionId);

        /// <summary>
        /// Adicione uma ação de update a uma transacao
        /// </summary>
        /// <param name="inTransactionId">Id da transação.</param>
        /// <param name="recursive">Determina se os objetos aninhados devem ser persistidos recursivamente</param>
        bool Update(int inTransactionId, bool recursive);

        /// <summary>
        /// Determina se os objetos aninhados devem ser persistidos recursivamente
        /// </summary>
        Task<bool> SaveAll();

        /// <summary>
        /// Adicione uma ação de saveAll a uma transacao
        /// </summary>
        /// <param name="inTransactionId">Id da transação.</param>
        bool SaveAll(int inTransactionId);

        /// <summary>
        /// Delete this instance.
        /// </summary>
        Task<bool> Delete();

        /// <summary>
        /// Delete the specified recursive.
        /// </summary>
        /// <param name="recursive">Indica que as ações de persistencia devem ser propagadas para os filhos</param>
        Task<bool> Delete(bool recursive);

        /// <summary>
        /// Adicione uma ação de delete a uma transacao
        /// </summary>
        /// <param name="inTransactionId">Id da transação.</param>
        bool Delete(int inTransactionId);

        /// <summary>
        /// Adicione uma ação de delete a uma transacao
        /// </summary>
        /// <param name="inTransactionId">Id da transação.</param>
        /// <param name="recursive">Indica que as ações de persistencia devem ser propagadas para os filhos</param>
        bool Delete(int inTransactionId, bool recursive);

        /// <summary>
        /// Raised around each persistence action; the Will events come before the write and the Did
        /// events after it.
        /// </summary>
        event PreActionHandler WillInsert;

        event PreActionHandler DidInsert;

        event PreActionHandler WillUpdate;

        event PreActionHandler DidUpdate;

        event PreActionHandler WillDelete;

        event PreActionHandler DidDelete;

        /// <summary>
        /// Hooks the implementation runs before and after each insert, update and delete.
        /// </summary>
        void PreInsert();

        void PosInsert();

        void PreUpdate();

        void PosUpdate();

        void PreDelete();

        void PosDelete();

        /// <summary>
        /// Determina se uma instancia esta em um estado valido para ser persistido
        /// </summary>
        bool IsValid();

        /// <summary>
        /// Retorna dados que identificam de forma unica o modelo em questão
        /// </summary>
        string ComputeSignature();

        /// <summary>
        /// Metodo para descriptografar valores em modelos que possuem membros criptografados
        /// </summary>
        /// <returns>The decrypt.</returns>
        /// <param name="base64">Base64.</param>
        string Decrypt(string base64);

        /// <summary>
        /// Metodo para criptografar valores em modelos que possuem membros criptografados
        /// </summary>
        /// <returns>The crypt.</returns>
        /// <param name="content">Content.</param>
        string Crypt(string content);

        /// <summary>
        /// Limpa os caches do modelo já descriptografados
        /// </summary>
        void CleanCryptMap();

        /// <summary>
        /// Retorna um valor que indica se um modelo foi descriptografado
        /// </summary>
        bool IgnoreCryptCache { get; set; }

        /// <summary>
        /// Snapshot, change check and rollback work together: HasChanges and RoolBackLastSnapShot
        /// compare against the last SnapShotModel call.
        /// </summary>
        void SnapShotModel();

        bool HasChanges();

        bool RoolBackLastSnapShot();

        /// <summary>
        /// Remove os fields que fazem cache em membros filhos do modelo
        /// Usado com flag de segurança para casos que o modelo é serializado e um campo interno não precisa ser salvo
        /// </summary>
        void RemoveChildrenReferenceCache();

        /// <summary>
        /// Returns a token for this model.
        /// </summary>
        string Token();
    }
}
